/*
 * A Unity component holding an inspector-editable list that pairs line text with an audio clip.
 */
using UnityEngine;

public class VODatabase : MonoBehaviour
{
	[System.Serializable]
	public struct Entry
	{
		public string line;

		public AudioClip clip;
	}

	public Entry[] entries;
}
