/*
 * Nothing is sent when CreatePost returns: the Request posts only when subscribed, and again for
 * each subscription. With blockInput, GameState.waitingServerResponse stays true while the post is
 * in flight and is cleared before the reply or error reaches the subscriber. Callers pass the
 * reply text to HasError to get the parsed JSON.
 */
using System;
using SimpleJSON;
using UniRx;
using UnityEngine;

/// <summary>
/// The game's client for its server: posts a form to the server's URL plus a path and yields the
/// reply text on the frame loop. The URL is the GAME_SERVER_URL setting, else the server on this
/// machine.
/// </summary>
public static class BgServer
{
	const string DEFAULT_URL = "http://127.0.0.1:5080/";

	public static string serverURL
	{
		get
		{
			string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if (string.IsNullOrEmpty(url)) url = DEFAULT_URL;
			return url.EndsWith("/") ? url : url + "/";
		}
	}

	public static IObservable<string> CreatePost(string path, WWWForm form, string waitMessage = null, bool blockInput = false, Action retry = null)
	{
		return new Request(serverURL + path, form, blockInput, retry);
	}

	/// <summary>
	/// Null tells the caller to stop: the reply was not JSON, or it had an "error" key while show
	/// was true. With show false an error reply is returned as is, so the caller must check
	/// node["error"] itself.
	/// </summary>
	public static JSONNode HasError(string reply, bool show = true)
	{
		JSONNode node = JSON.Parse(reply);
		if (node == null) {
			Debug.LogWarning("Server reply is not JSON: " + reply);
			if (show) MessageControllerNew.ShowMessage("Invalid reply from the server.", MessageControllerNew.Type.Error);
			return null;
		}
		if (node["error"] != null) {
			if (!show) return node;
			Debug.LogWarning("Server error: " + node["msg"].Value);
			MessageControllerNew.ShowMessage(node["msg"].Value, MessageControllerNew.Type.Error);
			return null;
		}
		return node;
	}

	public static void ErrorResponse(Exception ex, string text, bool show = false)
	{
		Debug.LogWarning(text + ": " + ex.Message);
		if (show) {
			MessageControllerNew.ShowMessage(string.IsNullOrEmpty(text) ? ex.Message : text + ": " + ex.Message, MessageControllerNew.Type.Error);
		}
	}

	class Request : IObservable<string>
	{
		readonly string url;
		readonly WWWForm form;
		readonly bool blockInput;
		readonly Action retry;

		public Request(string url, WWWForm form, bool blockInput, Action retry)
		{
			this.url = url;
			this.form = form;
			this.blockInput = blockInput;
			this.retry = retry;
		}

		public IDisposable Subscribe(IObserver<string> observer)
		{
			if (blockInput) GameState.waitingServerResponse = true;
			return ObservableWWW.Post(url, form).Subscribe(reply => {
				Done();
				observer.OnNext(reply);
				observer.OnCompleted();
			}, ex => {
				Done();
				if (retry == null) {
					observer.OnError(ex);
					return;
				}
				// Yes calls retry and this subscriber gets no further call; no ends it with the
				// original error.
				MessageControllerNew.ShowMessage("Could not reach the server. Try again?", MessageControllerNew.Type.Confirm,
					() => retry(), () => observer.OnError(ex));
			});
		}

		void Done()
		{
			if (blockInput) GameState.waitingServerResponse = false;
		}
	}
}
