/*
 * Holds two audio sources and a crossfade time; Start and Update have empty bodies, so it only
 * carries these settings.
 */
using UnityEngine;

public class AmbienceController : MonoBehaviour
{
	public AudioSource currentSource;
	public AudioSource nextSource;
	public float crossfadeTime = 1.0f;

	void Start()
	{
	}
	
	void Update()
	{
	}
}
