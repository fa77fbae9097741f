/*
 * Shows an ad popup. Assigning UI wires the skip button to dispose it and any other click to open
 * the player's ad link. CountDown needs UI set first, since Init fills _btnSkip.
 */
using UnityEngine;
using System.Collections;
using FairyGUI;

public class AdUIController : MonoBehaviour
{
    private GComponent _ui;
    public GComponent UI
    {
        get
        {
            return _ui;
        }
        set
        {
            _ui = value;
            Init();
        }
    }

    GComponent _btnSkip;

    void Init()
    {
        _btnSkip = UI.GetChild("btn").asButton;
        _btnSkip.onClick.Add((context) =>
        {
            // Stops the click reaching the popup's own handler, which would open the ad link.
            context.StopPropagation();
            UI.Dispose();
        });
        UI.onClick.Add(() =>
        {
            Application.OpenURL(Cache.Instance.PlayerInfo.AdUrl);
        });
    }

    public IEnumerator CountDown()
    {

        // Decrementing before display shows 4 down to 0, one second each, then disposes after five
        // seconds.
        int left = 5;
        while(left>0)
        {
            left--;
            _btnSkip.text = "跳过 " + left;
            yield return new WaitForSeconds(1);
        }
        UI.Dispose();
    }
}
