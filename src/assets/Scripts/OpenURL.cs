/*
 * Opens the url field either through Application.OpenURL or through openWindow, an external
 * function linked through __Internal.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class OpenURL : MonoBehaviour
{
    public string url;

    public void gotoWebsite()
    {
        Application.OpenURL(url);
    }

    [DllImport("__Internal", EntryPoint = "openWindow")]
    private static extern void openWindow(string url);

    public void OpenLinkJSPlugin()
    {
        openWindow(url);
    }
}
