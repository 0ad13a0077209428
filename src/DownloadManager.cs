/*
 * Fetches text by URL with Unity's WWW and keeps one download enumerator per URL, so callers
 * polling every frame get null until the text arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class DownloadManager
{
    private static Dictionary<string,IEnumerator> files = new Dictionary<string, IEnumerator>();

    public static IEnumerator<string> Download(string url)
    {
        Debug.Log("Downloading URL: " + url);

        // Each MoveNext yields null while the request is running, then yields its text.
        WWW www = new WWW(url);

        while (!www.isDone)
        {
            yield return null;
        }

        yield return www.text;
    }

    public static string getScene(string name)
    {
        string path = Config.getScenePath(name);
        return getFile(path);
    }

    internal static string getCampaign(string name)
    {
        string path = Config.getCampaignPath(name);
        return getFile(path);
    }

    public static string getFile(string url)
    {
        // Each call advances this URL's enumerator one step. A URL is downloaded only once until
        // Clear empties the cache.
        if (!files.ContainsKey(url))
        {
            files.Add(url, Download(url));
        }

        files[url].MoveNext();
        return files[url].Current as string;
    }

    public static void Clear()
    {
        files.Clear();
    }
}
