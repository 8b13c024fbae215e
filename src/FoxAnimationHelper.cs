/*
 * Plays the particle system on the child named SleepingDust, found once in Awake, whenever
 * ThrowSleepingDust is called.
 */
using UnityEngine;

public class FoxAnimationHelper : MonoBehaviour
{
	private ParticleSystem _sleepingDust;
	
	void Awake()
	{
		_sleepingDust = transform.Find("SleepingDust").GetComponent<ParticleSystem>();
	}

	public void ThrowSleepingDust()
	{
		_sleepingDust.Play();
	}
}
