using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A campaign node on the sortie map: stageNode is the node, and stage (from CombinedExploreMarker)
/// its first stage not yet cleared, left unset when the node has none. fallbackImage stands in for
/// a node without an image of its own.
/// </summary>
public class StageNodeMarker : CombinedExploreMarker
{
	public StageNode stageNode;
	public Image fallbackImage;

	void Awake()
	{
		markerType = MarkerType.Node;
	}
}
