/*
 * Keeps one shared receiver for native dialog button presses and runs the handler the game set for
 * the button that was pressed.
 */
using System;
using UnityEngine;


public class MobileNativeBehaviour : MonoBehaviour
{
    private static MobileNativeBehaviour _instance;

    public System.Action onClickButton1;
    public System.Action onClickButton2;
    public System.Action onClickButton3;

    /// <summary>
    /// On first use, finds an existing instance or, if the scene has none, makes a new GameObject
    /// with this component. Later calls return the cached one.
    /// </summary>
    public static MobileNativeBehaviour instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MobileNativeBehaviour>();
                if (_instance == null)
                {
                    GameObject go = new GameObject(typeof(MobileNative).Name);
                    _instance = go.AddComponent<MobileNativeBehaviour>();
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Takes the pressed button's name. Only "1", "2" and "3" run a handler; any other string or an
    /// unset handler does nothing.
    /// </summary>
    void onClickAlert(string buttonName)
    {
        switch (buttonName)
        {
            case "1":
                if (onClickButton1 != null) onClickButton1();
                break;
            case "2":
                if (onClickButton2 != null) onClickButton2();
                break;
            case "3":
                if (onClickButton3 != null) onClickButton3();
                break;
        }
    }

}
