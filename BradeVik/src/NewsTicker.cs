/*
 * Shows server news as text items that scroll leftward through a masked strip. The fetched list
 * and the fetchedNews flag are static, so once a request completes, later tickers and later
 * enables reuse its result and start RunTicker directly. OnDisable stops the coroutines and
 * destroys the spawned items, so each enable builds them again from the stored list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using GameLogic;
using TMPro;
using Newtonsoft.Json;

public class NewsTicker : MonoBehaviour
{
    [SerializeField] RectTransform maskRectTransform;
    [SerializeField] GameObject newsTextPrefab;
    List<TextMeshProUGUI> newsTextList = new List<TextMeshProUGUI>();
    static List<string> newsFromServer = new List<string>();
    static bool fetchedNews;
    Vector2 originalSizeDelta;

    void Awake()
    {
        originalSizeDelta = maskRectTransform.sizeDelta;

        if(HaveFetchedNews())
			StartCoroutine(RunTicker());
    }

	void OnEnable()
	{
        if (GameManager.GMInstance.platformClient.authStatus == BradeVik.KillerQueenX.AuthStatus.Authed)
		{
			if (HaveFetchedNews())
			{
				StartCoroutine(RunTicker());
				return;
			}

            StartCoroutine(FetchNews());
        }
	}

    void OnDisable() {
        StopAllCoroutines();

        foreach (TextMeshProUGUI newsText in newsTextList) {
			Destroy(newsText.gameObject);
        }
		newsTextList.Clear();
	}

    public void Run()
    {
        if(gameObject.activeSelf)
        {
            if(HaveFetchedNews())
            {
                StartCoroutine(RunTicker());
            }else
            {
                StartCoroutine(FetchNews());
            }
        }
    }

    public void UpdateWithPartyWidget(float offset) {
        maskRectTransform.sizeDelta = new Vector2(originalSizeDelta.x - offset, originalSizeDelta.y);
    }

    /// <summary>
    /// True only after a request has finished and returned at least one item. An empty or failed
    /// result sends callers to FetchNews, which then just starts RunTicker, so the request is not
    /// repeated.
    /// </summary>
    bool HaveFetchedNews()
    {
        return fetchedNews && newsFromServer.Count > 0;
    }

    IEnumerator FetchNews()
    {
        if(!fetchedNews)
        {
            // Copies the default headers so that adding auth headers leaves the shared dictionary
            // unchanged.
            var headers = new Dictionary<string, string>(GameLogic.AWS.defaultHeaders);
            GameManager.GMInstance.AddAuthHeaders(headers);

            UnityWebRequest request = new UnityWebRequest(GameLogic.AWS.CreateUrl(GameSparksCustomInitializer.Instance.environment, "/news"));
            request.method = "POST";
            request.downloadHandler = new DownloadHandlerBuffer();

            foreach(KeyValuePair<string, string> header in headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }

            var async = request.SendWebRequest();
            yield return async;
            var webRequest = async.webRequest;

            if (!webRequest.isNetworkError && !webRequest.isHttpError)
            {
                newsFromServer = JsonConvert.DeserializeObject<System.Collections.Generic.List<string>>(webRequest.downloadHandler.text);

                StartCoroutine(RunTicker());
            }
            else
            {
                Debug.Log($"---- FETCH NEWS REQUEST ERROR: {webRequest.downloadHandler.text}");
            }
            // Set on failure as well, so a failed request leaves the list empty for the rest of
            // the session.
            fetchedNews = true;
        }else
        {
            StartCoroutine(RunTicker());
        }
    }

    IEnumerator RunTicker()
    {
        // Exits when there is nothing to show or items already exist. Since the list is filled
        // before the first yield, a second start in the same frame (Awake, then OnEnable) ends
        // here.
        if(newsFromServer.Count == 0 || newsTextList.Count > 0)
        {
            yield break;
        }

        newsTextList.Clear();

		foreach (string newsText in newsFromServer)
		{
			TextMeshProUGUI go = Instantiate(newsTextPrefab, maskRectTransform).GetComponent<TextMeshProUGUI>();
			go.text = newsText;
			newsTextList.Add(go);
		}

		// Waits for the end of the frame so the new items have their layout before their edges are
		// measured.
		yield return new WaitForEndOfFrame();

		Vector3 maskMaxWorld = maskRectTransform.TransformPoint(maskRectTransform.rect.max);
		Vector3 maskMinWorld = maskRectTransform.TransformPoint(maskRectTransform.rect.min);
        // Blocks until the first item's right edge lies beyond the mask's right edge.
        yield return new WaitUntil(() =>
        {
            var maxWorld = newsTextList[0].rectTransform.TransformPoint(newsTextList[0].rectTransform.rect.max);
			return (maxWorld.x) > maskMaxWorld.x;
        });

        // Only the first item starts visible; the rest are switched on one by one as the loop
        // below reaches them.
        for(int i = 1; i < newsTextList.Count; i++)
        {
            newsTextList[i].gameObject.SetActive(false);
        }

        while(true) {
            // Speed is 1.5 world units per second of unscaled time, so time-scale changes don't
            // slow it; at 60 fps that is 0.025 units per frame.
            float amount = 1.5f * Time.unscaledDeltaTime;
            for(int i = 0; i < newsTextList.Count; i++)
            {
                var txt = newsTextList[i];
                if(txt.gameObject.activeSelf)
                {

                    txt.transform.position = new Vector3(
                        txt.transform.position.x - amount,
                        txt.transform.position.y,
                        txt.transform.position.z);

                    var maxWorld = txt.rectTransform.TransformPoint(txt.rectTransform.rect.max);
                    // if textbox edge is within the mask bounds, start the next one
                    if(maxWorld.x < maskMaxWorld.x) {
                        int nextIndex = i + 1;
                        // Wraps to the first item after the last, so the news loops.
                        if(nextIndex == newsTextList.Count) 
						{
                            nextIndex = 0;
                        }

                        var nextTxt = newsTextList[nextIndex];
                        if(!nextTxt.gameObject.activeSelf) {
                            nextTxt.gameObject.SetActive(true);
                        }
                    }

                    // if we're past the bounds, reset position and turn off
                    if(maxWorld.x < maskMinWorld.x) {
                        txt.rectTransform.anchoredPosition = new Vector3(0, txt.rectTransform.anchoredPosition.y, 0);
                        // With a single item it stays active and simply restarts from the reset
                        // position.
                        if (newsTextList.Count != 1) {
							txt.gameObject.SetActive(false);
                        }
              
                    }
                }
            }

            yield return true;
        }
    }
}
