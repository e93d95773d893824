/*
 * Keeps a name-to-status map for named events and advances an RSG promise timer by the frame's
 * delta time on every Update, exposing the timer for timed promises. Start creates both, so
 * nothing here may be called before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;
using RSG;

public class PromiseEvent : MonoBehaviour
{
    private IPromiseTimer promiseTimer;
    public IPromiseTimer PromiseTimer
    {
        get { return promiseTimer; }
    }
    private Dictionary<string, int> eventList; //status 0 - Promise created 1 - Completed

    // Start is called before the first frame update
    void Start()
    {
        promiseTimer = new PromiseTimer();
        eventList = new Dictionary<string, int>();
    }

    // Update is called once per frame
    void Update()
    {
        promiseTimer.Update(Time.deltaTime);
    }

    public int EventStatus(string eventname)
    {
        if (!eventList.ContainsKey(eventname))
        {
            // -1 marks an unknown name, apart from the 0 and 1 statuses.
            return -1;
        }
        return eventList[eventname];
    }

    public void UpdateEventStatus(string eventname, int status)
    {
        // Sets or adds the entry, unlike RegisterEvent, which refuses a name already present.
        eventList[eventname] = status;
    }

    public bool RegisterEvent(string eventname)
    {
        if(eventList.ContainsKey(eventname)) {
            return false;
        }
        
        eventList.Add(eventname , 0);
        return true;
    }

    public void RemoveEvent(string eventname)
    {
        if(eventList.ContainsKey(eventname)) {
            eventList.Remove(eventname);
        }
    }

    public bool HasEvent(string eventname) 
    {
        return eventList.ContainsKey(eventname);
    }
}
