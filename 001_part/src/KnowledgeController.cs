using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Process-wide singleton for the studio's knowledge base, the material the presenter answers
/// questions from. Its card in the room (LivingRCKnowledge) shows the knowledge base's name.
/// </summary>
public class KnowledgeController
{
    private static KnowledgeController instance = null;
    private static object obj = new object();

    private KnowledgeController() { }

    public static KnowledgeController Instance
    {
        get
        {
            lock (obj)
            {
                if (instance == null)
                {
                    instance = new KnowledgeController();
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// 知识库功能: loads the name of the studio's knowledge base into its card; an empty name means
    /// the studio has none.
    /// </summary>
    public void baseInit()
    {
        Label nameLabel = UIName.GetRootView().Query<VisualElement>("LivingRCKnowledge").First().Query<Label>("LivingRCKnowledgeName").First();
        nameLabel.text = UILocalization.GetLocalText("无");

        var req = new RequestHelper
        {
            Uri = CommonUtil.API_HOST + "/internal/studio/knowledgeBase?studio_id=" + PlayerPrefs.GetString("studio_id"),
            Method = "GET",
            Timeout = 10,
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            }
        };
        RestClient.Request(req).Then(response =>
        {
            CommonUtil.LogInfo("knowledgeBase: " + response.Text);
            ResultData<string> result = JsonUtility.FromJson<ResultData<string>>(response.Text);
            if (result.code == 0 && !string.IsNullOrEmpty(result.data))
            {
                nameLabel.text = result.data;
            }
        }).Catch(err =>
        {
            CommonUtil.LogError("knowledgeBase err: " + err.Message);
        });
    }
}
