/*
 * Logging and canvas-group helpers, plus coroutines that fetch asset bundles and put their
 * textures or scene prefabs in place. Each loader yields LoadBundle, which looks up the bundle's
 * version in AssetBundleManager.bundlesHashTable, then downloads the bundle or reuses the cached
 * copy and hands it back through a callback. When that fails, the callback never runs, the bundle
 * stays null and the caller stops without changing anything. The coroutines need StartCoroutine
 * for their nested yields to be waited on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game-wide helpers: logging, canvas groups, and loading textures, ships and space scenes from
/// the game's asset bundles (see AssetBundleManager).
/// </summary>
public static partial class Utils
{
	/// <summary>The texture kinds; each is loaded from its own bundle, Textures_[kind].</summary>
	public enum TextureType
	{
		Skill,
		Equipment,
		Crew,
		Ship,
		Standard
	}

	/// <summary>The prefab kinds GetGameObject loads; each has its Resources folder, [kind]s/.</summary>
	public enum GameObjectType
	{
		Ship
	}

	public static void DebugLog(string message)
	{
		Debug.Log(message);
	}

	public static void DebugLogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void ShowCanvasGroup(CanvasGroup group)
	{
		group.alpha = 1f;
		group.interactable = true;
		group.blocksRaycasts = true;
	}

	public static void HideCanvasGroup(CanvasGroup group)
	{
		// Alpha, interactable and blocksRaycasts change together, so a hidden group also stops
		// catching taps meant for what lies beneath it.
		group.alpha = 0f;
		group.interactable = false;
		group.blocksRaycasts = false;
	}

	public static IEnumerator SetTextureAssetBundle(string iconName, RawImage image, TextureType type, bool enableImage = false, bool setNativeSize = false)
	{
		if (string.IsNullOrEmpty(iconName)) yield break;
		AssetBundle bundle = null;
		yield return LoadBundle("Textures_" + type, b => bundle = b);
		// The image is checked after the download, because it may have been destroyed while the
		// download was running.
		if (bundle == null || image == null) yield break;
		image.texture = bundle.LoadAsset(iconName, typeof(Texture2D)) as Texture2D;
		if (enableImage) image.enabled = true;
		if (setNativeSize) image.SetNativeSize();
	}

	public static IEnumerator SetSimpleShipTexture(string texture, string oldTexture, GameObject shipModel)
	{
		// Nothing is loaded when the texture is empty or is already the one named by oldTexture.
		if (string.IsNullOrEmpty(texture) || texture == oldTexture || shipModel == null) yield break;
		AssetBundle bundle = null;
		yield return LoadBundle("Textures_" + TextureType.Ship, b => bundle = b);
		if (bundle == null) yield break;
		Texture2D newTexture = bundle.LoadAsset(texture, typeof(Texture2D)) as Texture2D;
		foreach (Renderer r in shipModel.GetComponentsInChildren<Renderer>()) {
			Texture current = r.material.mainTexture;
			// With an empty oldTexture every renderer gets the new texture. Otherwise only
			// renderers with no texture or with the old one do, so other textured pieces keep
			// theirs.
			if (current == null || string.IsNullOrEmpty(oldTexture) || current.name == oldTexture) {
				r.material.mainTexture = newTexture;
			}
		}
	}

	public static IEnumerator GetSpaceSceneAssetBundle(string sceneName, GameObject holder, Vector3 position)
	{
		AssetBundle bundle = null;
		yield return LoadBundle(sceneName, b => bundle = b);
		if (bundle == null || holder == null) yield break;
		GameObject scene = Object.Instantiate(bundle.LoadAsset(sceneName, typeof(GameObject))) as GameObject;
		scene.transform.SetParent(holder.transform, false);
		scene.transform.localPosition = position;
	}

	public static GameObject GetGameObject(string name, GameObjectType type)
	{
		// The folder is the type's name plus "s/", so Ship with the name "X" loads Ships/X.
		return Object.Instantiate(Resources.Load(type + "s/" + name, typeof(GameObject))) as GameObject;
	}

	public static string translatedItemStatName(string key)
	{
		// The key is looked up uppercased, with itself as the fallback: "power" looks up POWER and
		// shows "power" when that entry is missing.
		return LocalizationPackage.Language.Get(key.ToUpper(), Constants.TRANSLATION_SHEET_GAME_TERMS, key);
	}

	public static void UpdateButtonTranslationText(Button button, string key, string sheet, string fallback)
	{
		Text label = button.GetComponentInChildren<Text>();
		if (label != null) {
			label.text = LocalizationPackage.Language.Get(key, sheet, fallback);
		}
	}

	static IEnumerator LoadBundle(string name, System.Action<AssetBundle> done)
	{
		// Bundle names are lowercased both for the lookup and in the URL, so callers may pass any
		// case.
		object version = AssetBundleManager.bundlesHashTable[name.ToLower()];
		if (version == null) {
			Debug.Log("Asset bundle not in the list: " + name);
			yield break;
		}
		string url = Constants.StaticServerURL + Constants.BundlesPath + name.ToLower() + Constants.BundlesExt;
		// The version from the table decides whether the cached copy is reused or the bundle is
		// downloaded again.
		WWW www = WWW.LoadFromCacheOrDownload(url, (int)version);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.Log(www.error + " url: " + url);
			yield break;
		}
		done(www.assetBundle);
	}

	public static int CheckLevelUp2(int level, int xp)
	{
		// Never lowers the level: level 5 with XP worth level 4 stays at 5, while XP worth level 7
		// gives 7.
		return Mathf.Max(level, Level.GetLevelByXp2(xp));
	}

	public static IEnumerator GetShipTextureAssetBundle(string texture, string oldTexture, FracturedObject fractured)
	{
		if (fractured == null) yield break;
		yield return SetSimpleShipTexture(texture, oldTexture, fractured.gameObject);
	}
}
