using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Editor of the dialogue mode's wake word. Saving stores the word on the server; the room then
/// reads it back into its label and PlayerPrefs "dialogue_arousal_word" (getDialogueInfo).
/// </summary>
public class Dialog_WakeUpWord : Dialog_Base
{
    public const string VIEW = "UI/Uxml/WakeUpWord";

    public override bool Load()
    {
        if (!base.Load()) { return false; }

        //取消
        SelfView.Q<Label>("WakeUpWordCancel").RegisterCallback<ClickEvent>(cancelClick);
        //保存
        SelfView.Q<Label>("WakeUpWordSave").RegisterCallback<ClickEvent>(saveClick);
        return true;
    }

    public override void Show(object param)
    {
        base.Show(param);
        SelfView.Q<TextField>("WakeUpWordIpt").value = PlayerPrefs.GetString("dialogue_arousal_word");
    }

    private void cancelClick(ClickEvent evt)
    {
        evt.StopPropagation();
        MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
    }

    private void saveClick(ClickEvent evt)
    {
        evt.StopPropagation();
        string word = SelfView.Q<TextField>("WakeUpWordIpt").value;
        StudioSrv.dialogueArousalWord(word, "save", (response) =>
        {
            var result = JsonUtility.FromJson<ResultData<DialogueArousalWordData>>(response.Text);
            if (result.code != 0)
            {
                Toast.ShowDialog("操作失败", result.message);
                return;
            }
            MBSingleton<UIManager>.Instance.CloseUI(VIEW, true);
            RoomController.Instance.getDialogueInfo();
        });
    }
}
