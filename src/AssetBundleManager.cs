using System.Collections;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Knows the game's asset bundles: their list and versions come from the bundle list shipped
/// with the game (Resources/Data/bundles), {"version":N,"bundles":[{"f":name,"v":version}...]}.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
	const string BUNDLE_LIST = "Data/bundles";

	public static Hashtable bundlesHashTable = new Hashtable();
	public static JSONClass assetsList;
	public static int latestVersion = 0;

	public static void InitAssetBundle()
	{
		bundlesHashTable.Clear();
		TextAsset list = Resources.Load(BUNDLE_LIST, typeof(TextAsset)) as TextAsset;
		assetsList = JSON.Parse(list.text) as JSONClass;
		latestVersion = assetsList["version"].AsInt;
		for (int i = 0; i < assetsList["bundles"].Count; i++) {
			JSONNode bundle = assetsList["bundles"][i];
			bundlesHashTable[bundle["f"].Value.ToLower()] = bundle["v"].AsInt;
		}
	}
}
