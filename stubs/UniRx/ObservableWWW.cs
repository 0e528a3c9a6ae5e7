// Stand-in for UniRx: ObservableWWW, web requests as streams, and WWWErrorException. Each
// subscription makes its own request through the engine stand-in's WWW (which runs it on the
// thread pool); the frame loop looks at it once a frame, and when it is done the subscriber
// gets the result there: the value then completion, or OnError(WWWErrorException) when the
// WWW has an error. Disposing the subscription stops the watch (the request itself runs on).
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class ObservableWWW
	{
		/// <summary>A GET of url; gives the finished WWW.</summary>
		public static IObservable<WWW> GetWWW(string url)
		{
			return Request(() => new WWW(url), www => www);
		}

		/// <summary>A POST of the form to url; gives the reply's text.</summary>
		public static IObservable<string> Post(string url, WWWForm form)
		{
			return Request(() => new WWW(url, form ?? new WWWForm()), www => www.text);
		}

		static IObservable<T> Request<T>(Func<WWW> start, Func<WWW, T> result)
		{
			return Rx.Create<T>(observer => {
				WWW www = start();
				return FrameLoopScheduler.Instance.EveryFrame(() => {
					if (!www.isDone) return true;
					if (!string.IsNullOrEmpty(www.error)) {
						observer.OnError(new WWWErrorException(www));
					} else {
						observer.OnNext(result(www));
						observer.OnCompleted();
					}
					return false;
				});
			});
		}
	}

	/// <summary>A request whose WWW ended with an error: no connection, a timeout, or an HTTP status that is not a success.</summary>
	public class WWWErrorException : Exception
	{
		/// <summary>WWW.error as it was.</summary>
		public string RawErrorMessage { get; private set; }

		/// <summary>Whether a server answered (the headers hold a STATUS line).</summary>
		public bool HasResponse { get; private set; }

		/// <summary>The status code of the STATUS line, or 0 with no response.</summary>
		public HttpStatusCode StatusCode { get; private set; }

		/// <summary>The response headers, keyed in upper case as WWW gives them; empty with no response.</summary>
		public Dictionary<string, string> ResponseHeaders { get; private set; }

		public WWWErrorException(WWW www) : base(www.error)
		{
			RawErrorMessage = www.error;
			ResponseHeaders = new Dictionary<string, string>(www.responseHeaders ?? new Dictionary<string, string>());
			if (ResponseHeaders.TryGetValue("STATUS", out string status)) {
				HasResponse = true;
				// "HTTP/1.1 404 Not Found"
				string[] parts = status.Split(' ');
				if (parts.Length > 1 && int.TryParse(parts[1], out int code)) StatusCode = (HttpStatusCode)code;
			}
		}
	}
}
