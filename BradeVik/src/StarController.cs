/*
 * Fills the "TiledMap/Stars" object with 215 randomly placed star prefabs of five kinds, plus one
 * instance of each of three meteor prefabs, all at scale 22. It then runs an endless loop that
 * moves a random meteor to a random spot and fires its "Shoot" trigger every one to two seconds.
 */
using UnityEngine;
using System.Collections;
using BradeVik.KillerQueenX.Extensions;

public class StarController : MonoBehaviour {

	string[] meteors = { "LargeMeteor", "MediumMeteor", "SmallMeteor" };
	Animator[] meteorsAnimators;

	void Start () {
		createRandomStars("static", 150);
		createRandomStars("tiny", 30);
		createRandomStars("small", 20);
		createRandomStars("medium", 10);
		createRandomStars("large", 5);

		// Meteors
		meteorsAnimators = new Animator[meteors.Length];
		for (int i = 0; i < meteors.Length; i++)
		{
			var meteor = meteors[i];
			// Meteors keep their prefab position until the loop first moves them.
			var go = Instantiate(GameManager.GMInstance.assetSystem.LoadAsset<GameObject>(meteor, "Assets/Prefabs/BGElements/" + meteor + ".prefab"));
			var starsMap = GameObject.Find("TiledMap/Stars");
			go.transform.SetParent(starsMap.transform, false);
			go.transform.localScale = new Vector3(22f, 22f, 22f);
			meteorsAnimators[i]=go.GetComponent<Animator>();
		}
		StartCoroutine(ShootMeteor());


	}

	IEnumerator ShootMeteor()
	{
		while (true)
		{
			// The float overload gives a wait anywhere from 1 to 2 seconds. The integer ranges
			// below give x from -960 to 959 and y from -512 to 511.
			var rndWaitTime = Random.Range(1, 2f);
			Vector3 meteorPositions = new Vector3(Random.Range(-960, 960), Random.Range(-512, 512), 0);
			var meteor = meteorsAnimators[Random.Range(0, meteorsAnimators.Length)];
			if (meteor != null)
			{
				meteor.transform.localPosition = meteorPositions;
				meteor.SetTrigger("Shoot");
			}
			yield return new WaitForSeconds(rndWaitTime);
		}
	}

	void createRandomStars(string type, int count)
	{
		string star = "";
		for (int i = 0; i < count; i++)
		{
			Vector3 starPosition = new Vector3(Random.Range(-960, 960), Random.Range(-512, 512), 0);
			GameObject go;
			if (type == "static")
			{
				// Integer Random.Range excludes the maximum, so this picks StarStatic1 or
				// StarStatic2.
				int rand = Random.Range(1, 3);
				star = "StarStatic" + rand;
			}
			else if (type == "tiny")
			{
				star = "TinyStar";
			}
			else if (type == "small")
			{
				star = "SmallStar";
			}
			else if (type == "medium")
			{
				star = "MediumStar";
			}
			else if (type == "large")
			{
				star = "LargeStar";
			}

			go = Instantiate(GameManager.GMInstance.assetSystem.LoadAsset<GameObject>(star,  "Assets/Prefabs/BGElements/" + star + ".prefab"));
			var starsMap = GameObject.Find("TiledMap/Stars");
			go.transform.SetParent(starsMap.transform, false);
			go.transform.localPosition = starPosition;
			go.transform.localScale = new Vector3(22f, 22f, 22f);
		}
	}

}
