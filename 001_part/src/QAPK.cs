using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Q&A PK overlay of the live, the component of the "Prefab/QAPK" prefab. While enabled it runs
/// its questions in turn: a question is open for QATimeDown seconds, and each viewer who answers
/// puts an avatar on the left or right side; then the overlay hides for QAInterval seconds, and the
/// next question opens with empty sides.
/// </summary>
public class QAPK : MBSingleton<QAPK>
{
    private bool qaEnabled;
    private bool answering;
    private float roundTime;
    private Transform leftSide;
    private Transform rightSide;
    private TextMeshProUGUI timeDownText;

    public List<PKQuestion> QuestionList { get; set; } = new List<PKQuestion>();

    /// <summary>
    /// Seconds a question stays open.
    /// </summary>
    public int QATimeDown { get; set; }

    /// <summary>
    /// Seconds between two questions.
    /// </summary>
    public int QAInterval { get; set; }

    /// <summary>
    /// On opens the first question; off stops the questions. Either way the sides are emptied.
    /// </summary>
    public bool Enabled
    {
        get { return qaEnabled; }
        set
        {
            qaEnabled = value;
            answering = value;
            roundTime = 0;
            ClearSides();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        leftSide = Utils_tools.FindDeepChild(gameObject, "PKLeft");
        rightSide = Utils_tools.FindDeepChild(gameObject, "PKRight");
        Transform timeDown = Utils_tools.FindDeepChild(gameObject, "PKTimeDown");
        if (timeDown != null)
        {
            timeDownText = timeDown.GetComponent<TextMeshProUGUI>();
        }
    }

    void Update()
    {
        if (!qaEnabled || QuestionList.Count == 0)
        {
            return;
        }
        roundTime += Time.deltaTime;
        if (answering)
        {
            if (timeDownText != null)
            {
                timeDownText.text = Math.Max(QATimeDown - (int)roundTime, 0).ToString();
            }
            if (roundTime >= QATimeDown)
            {
                answering = false;
                roundTime = 0;
                SetActive(false);
            }
        }
        else if (roundTime >= QAInterval)
        {
            answering = true;
            roundTime = 0;
            ClearSides();
            SetActive(true);
        }
    }

    /// <summary>
    /// Shows or hides what the overlay draws; the component itself keeps running.
    /// </summary>
    public void SetActive(bool active)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// A viewer who answered "a".
    /// </summary>
    public void addLeft(string headimg, string nickname)
    {
        addAvatar(leftSide, headimg, nickname);
    }

    public void addRight(string headimg, string nickname)
    {
        addAvatar(rightSide, headimg, nickname);
    }

    /// <summary>
    /// Answers count only while a question is open.
    /// </summary>
    private void addAvatar(Transform side, string headimg, string nickname)
    {
        if (!answering || side == null)
        {
            return;
        }
        Debug.Log("QAPK " + side.name + ": " + nickname);
        GameObject avatar = new GameObject(nickname);
        avatar.transform.SetParent(side, false);
        RawImage image = avatar.AddComponent<RawImage>();
        NetTextureManager.Instance.Get(headimg, (Texture2D texture) =>
        {
            // The side may have been emptied while the avatar downloaded.
            if (image != null)
            {
                image.texture = texture;
            }
        });
    }

    private void ClearSides()
    {
        foreach (Transform side in new[] { leftSide, rightSide })
        {
            if (side == null)
            {
                continue;
            }
            foreach (Transform avatar in side)
            {
                Destroy(avatar.gameObject);
            }
        }
    }
}
