/*
 * Starts the brawl by enabling the camera on the object tagged AnimRoot and playing BrawlAnim on
 * its StageCanvas/Stage animator.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BrawlHelper : MonoBehaviour
{
	public void StartBrawl()
	{
		var animRoot = GameObject.FindGameObjectWithTag("AnimRoot");
		animRoot.GetComponent<Camera>().enabled = true;
		animRoot.transform.Find("StageCanvas/Stage").GetComponent<Animator>().Play("BrawlAnim");
	}
}
