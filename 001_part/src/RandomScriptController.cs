/*
 * Keeps one rule set fetched from the studio service. On each call with an elapsed time, it
 * decides whether to fire a server-side random trigger for interaction type "40" or "45". getRule
 * must complete before the query methods run, since they read the rules array it fills. Status
 * reports whether an enabled, non-empty rule set arrived, and stopRun clears it. Each query method
 * acts only when the comment list controller lists its type, fires at most once per call, and
 * sends the trigger through triggerRule, which only logs the reply.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class RandomScriptController
{
    /// <summary>
    /// Created on first access to Instance; the lock keeps concurrent first calls from building two
    /// instances.
    /// </summary>
    private static RandomScriptController instance = null;
    private static readonly object obj = new object();

    private MainContainer mainControl;
    private VisualElement rootView;
    private bool status;
    /// <summary>
    /// Filled only by getRule; the query methods read it and assume it has been set.
    /// </summary>
    private RandomScriptRulesData[] rules;

    private RandomScriptController()
    {

    }

    public static RandomScriptController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new RandomScriptController();
                }
                return instance;
            }
        }
    }

    public bool Status
    {
        get { return status; }
    }

    public void Init(MainContainer mainView)
    {
        mainControl = mainView;
        rootView = mainControl.RootView;
    }

    public void getRule()
    {
        // Status is cleared before the request and set again only from the reply, so it stays
        // false until a reply arrives and stays false when the reply fails.
        status = false;
        StudioSrv.getRandRule(PlayerPrefs.GetString("studio_id"), response =>
        {
            CommonUtil.LogInfo("====== Rs - getRule: " + response.Text + " ======");
            var result = JsonUtility.FromJson<ResultData<RandomScriptData>>(response.Text);
            if (result.code == 0)
            {
                // Rules are kept only when the rule set is enabled (status "1"), and Status
                // becomes true only if at least one rule came back.
                if (result.data.status == "1")
                {
                    rules = result.data.rules;
                    if (rules.Length != 0)
                    {
                        status = true;
                    }
                }
            }
            else
            {
                // On a non-zero code the server's message is shown and any previously loaded rules
                // stay in place.
                Toast.ShowDialog("提示", result.message, false, null, null);
            }
        });
    }

    public void randomScriptQuery(int time)
    {
        if (rules.Length == 0)
        {
            return;
        }
        // Only the first "40" entry in the comment list's types matters, because the loop returns
        // after handling it; without such an entry nothing fires.
        foreach (string interactType in CommentListController.Instance.interactType)
        {
            if (interactType != "40")
            {
                continue;
            }
            foreach (RandomScriptRulesData rule in rules)
            {
                // Only trigger modes "1" and "2" are handled, and a "0" in either frequency field
                // disables the rule.
                if (rule.interact_type != "40" || (rule.trig != "1" && rule.trig != "2"))
                {
                    continue;
                }
                if (rule.frequency_every == "0" || rule.frequency_time == "0")
                {
                    continue;
                }

                // trig_time and frequency_every are multiplied by 60 to match the units of time; a
                // trigTime of 0 means no cutoff, otherwise the rule stops firing once time passes
                // it.
                int trigTime = int.Parse(rule.trig_time) * 60;
                // Non-positive values fall back to 1, so neither the modulo nor the division below
                // uses a zero divisor.
                int frequencyEvery = int.Parse(rule.frequency_every) > 0 ? int.Parse(rule.frequency_every) * 60 : 1;
                int frequencyTime = int.Parse(rule.frequency_time) > 0 ? int.Parse(rule.frequency_time) : 1;
                if (rule.trig == "1")
                {
                    CommonUtil.LogInfo(string.Format("randomScriptQuery - trig: {0} - trigTime: {1} - frequencyEvery: {2} frequencyTime: {3}", rule.trig, trigTime, frequencyEvery, frequencyTime));
                }

                if (trigTime == 0 || time <= trigTime)
                {
                    int elapsed = time % frequencyEvery;
                    int interval = frequencyEvery / frequencyTime;
                    // With frequency_every 5 and frequency_time 3, frequencyEvery is 300 and
                    // interval is 100, so times 0, 100, 200, 300 and so on fire; the first
                    // matching rule fires and ends the call.
                    if (interval > 0 && elapsed % interval == 0)
                    {
                        triggerRule("40", "randomScriptQuery");
                        return;
                    }
                }
            }
            return;
        }
    }

    /// <summary>
    /// Same schedule as randomScriptQuery but for type "45", with no fallbacks. An interval that is
    /// not positive, such as 0 when frequency_time exceeds frequency_every*60, never triggers.
    /// </summary>
    public void CommentNoticeQuery(int time)
    {
        if (rules.Length == 0)
        {
            return;
        }
        // As in randomScriptQuery, only the first "45" entry is handled and at most one trigger
        // fires per call.
        foreach (string interactType in CommentListController.Instance.interactType)
        {
            if (interactType != "45")
            {
                continue;
            }
            foreach (RandomScriptRulesData rule in rules)
            {
                if (rule.interact_type != "45" || (rule.trig != "1" && rule.trig != "2"))
                {
                    continue;
                }
                if (rule.frequency_every == "0" || rule.frequency_time == "0")
                {
                    continue;
                }

                int trigTime = int.Parse(rule.trig_time) * 60;
                int frequencyEvery = int.Parse(rule.frequency_every) * 60;
                int frequencyTime = int.Parse(rule.frequency_time);

                if (trigTime == 0 || time <= trigTime)
                {
                    int elapsed = time % frequencyEvery;
                    int interval = frequencyEvery / frequencyTime;
                    if (interval > 0 && elapsed % interval == 0)
                    {
                        triggerRule("45", "CommentNoticeQuery");
                        return;
                    }
                }
            }
            return;
        }
    }

    /// <summary>
    /// Clears Status only; the loaded rules are kept.
    /// </summary>
    public void stopRun()
    {
        status = false;
    }

    /// <summary>
    /// Sends the trigger for the stored studio id, or an empty id if none is stored; the reply is
    /// only logged, tagged with source.
    /// </summary>
    private void triggerRule(string interactType, string source)
    {
        StudioSrv.triggerRand(PlayerPrefs.GetString("studio_id", ""), interactType, response =>
        {
            Debug.Log("====== Rs - " + source + " - response: " + response.Text + " ======");
        });
    }
}
