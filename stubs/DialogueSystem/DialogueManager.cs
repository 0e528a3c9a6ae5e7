// Stand-in for the dialogue system package's DialogueManager and DialogueDatabase. The
// conversations are authored in database assets that are not in the first commit, so a
// conversation shows no lines here: starting one prints its title.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
	public class DialogueManager : MonoBehaviour
	{
		public static void StartConversation(string title)
		{
			Debug.Log("Conversation: " + title);
		}

		public static void StopConversation()
		{
		}
	}

	public class DialogueDatabase : ScriptableObject
	{
	}
}
