/*
 * Keeps one lazily built shared instance that stores a MainContainer and its root view once Init
 * is called, while menuInit only logs the channel it receives.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ChannelController
{
    private MainContainer mainControl;
    private VisualElement rootView;
    private static ChannelController instance = null;
    private static object obj = new object();

    private ChannelController() { }

    public static ChannelController Instance
    {
        get
        {
            // Taking the lock around the null check stops two threads from each building an
            // instance on first access.
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new ChannelController();
                }
                return instance;
            }
        }
    }

    public void Init(MainContainer mainView){
        this.mainControl = mainView;
        this.rootView = mainControl.RootView;
    }

    public void menuInit(string channel)
    {
        Debug.Log("====== menuInit channel: " + channel + " ======");
    }
}
