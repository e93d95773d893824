/*
 * Drives a dropdown of comment groups inside a UI Toolkit tree. Init hooks up the mask and list
 * elements: a click on the mask rebuilds and shows the list, and the pointer leaving either
 * element hides it. commentGroupListInit fetches the groups from StudioSrv, refills the shared
 * groupList and rebuilds the rows. The selected group id is stored in PlayerPrefs under
 * studio_interact_group_id and defaults to "1". Row building reads it to mark and lift the
 * selected row, and a row click writes it. Init must run first, since every lookup goes through
 * rootView.
 */
using System.Collections.Generic;
using Proyecto26;
using UnityEngine;
using UnityEngine.UIElements;

/**
 * @description 备注组
 */
public class CommentGroupController
{
    private VisualElement rootView;
    /// <summary>
    /// The fetch callback clears and refills this same list object, so a list handed out by
    /// GroupList shows each reload in place.
    /// </summary>
    List<CommentGroupData> groupList = new List<CommentGroupData>();
    private static CommentGroupController instance = null;
    private static object obj = new object();

    private CommentGroupController(){}

    public static CommentGroupController Instance
    {
        get
        {
            lock (obj)
            {
                if(instance == null)
                {
                    instance = new CommentGroupController();
                }
                return instance;
            }
        }
    }

    public List<CommentGroupData> GroupList{
        get{return groupList;}
    }

    /**
     * @description 评论列表-分组-按钮-事件注册
     */
    public void Init(VisualElement mainView)
    {
        this.rootView = mainView;
        var commentGroupMask = rootView.Query<VisualElement>("CommentGroupWMSMask").First();
        commentGroupMask.RegisterCallback<ClickEvent>(commentGroupShow);
        commentGroupMask.RegisterCallback<MouseLeaveEvent>(commentGroupHide);

        var commentGroupList = rootView.Query<ScrollView>("CommentGroupWMList").First();
        commentGroupList.RegisterCallback<MouseLeaveEvent>(commentGroupHide);
        // Leaving the mask hides the list, and entering the list shows it again, so the pointer
        // can move from the mask into the list.
        commentGroupList.RegisterCallback<MouseEnterEvent>(commentGroupEnter);
    }

    /**
     * @description 备注组 - 显示
     */
    void commentGroupEnter(MouseEnterEvent evt){
        evt.StopPropagation();
        var commentGroupList = rootView.Query<ScrollView>("CommentGroupWMList").First();
        commentGroupList.style.display = DisplayStyle.Flex;
    }

    /**
     * @description 备注组 - 显示
     */
    public void commentGroupShow(ClickEvent evt){
        evt.StopPropagation();
        // Rows are rebuilt on each click, so the mark follows the id that is stored at that
        // moment.
        commentGroupListGen();
        var commentGroupList = rootView.Query<VisualElement>("CommentGroupWMList").First();
        commentGroupList.style.display = DisplayStyle.Flex;
    }

    /**
     * @description 备注组-隐藏
     */
    public void commentGroupHide(MouseLeaveEvent evt){
        evt.StopPropagation();
        var commentGroupList = rootView.Query<VisualElement>("CommentGroupWMList").First();
        commentGroupList.style.display = DisplayStyle.None;
    }

    /**
     * @description 备注组 - 列表 - 生成
     */
    public void commentGroupListGen(){
        var commentGroupList = rootView.Query<ScrollView>("CommentGroupWMList").First();
        commentGroupList.Clear();
        var commentGroupSeled = rootView.Query<Label>("CommentGroupWMSName").First();
        // The label is cleared first and stays empty when no group matches the stored id.
        commentGroupSeled.text = "";
        string selectedGroupId = PlayerPrefs.GetString("studio_interact_group_id", "1");
        float height = 0;
        foreach(var group in groupList){
            var commentGroupRow = new VisualElement();
            commentGroupRow.name = "CommentGroupWMLRow";
            commentGroupRow.AddToClassList("commentgroup-wml-row");
            
            var commentGroupRName = new Label();
            commentGroupRName.name = "CommentGroupWMLRName";
            commentGroupRName.text = group.name ?? "";
            commentGroupRName.AddToClassList("commentgroup-wmlr-name");
            commentGroupRow.Add(commentGroupRName);
                
            var commentGroupRSeled = new VisualElement();
            commentGroupRSeled.name = "CommentGroupWMLRSeled";
            commentGroupRSeled.AddToClassList("commentgroup-wmlr-seled");
            // The ids are compared as strings against the stored preference, so the default "1"
            // only matches a group whose id is exactly "1".
            if(group.id == selectedGroupId){
                CommonUtil.LogInfo("====== select group id: " + group.id + " - name: " + group.name + " ======");
                commentGroupSeled.text = group.name ?? "";
                commentGroupRow.AddToClassList("active");
                commentGroupRSeled.AddToClassList("active");
            }
            commentGroupRow.Add(commentGroupRSeled);

            var commentGroupRowItem = new VisualElement();
            commentGroupRowItem.name = "CommentGroupWMLRMask";
            commentGroupRowItem.tooltip = group.id + "-" + group.name;
            commentGroupRowItem.AddToClassList("cursor-click");
            commentGroupRowItem.AddToClassList("commentgroup-wmlr-mask");
            commentGroupRow.Add(commentGroupRowItem);

            // The selected row goes to index 0 of the content container and the others are
            // appended. For example, ids 1, 2, 3 with 2 stored give the order 2, 1, 3.
            if(group.id == selectedGroupId){
                commentGroupList.contentContainer.Insert(0, commentGroupRow);
            }else{
                commentGroupList.Add(commentGroupRow);
            }
            
            // Each row counts as 40 pixels, so the list height is 40 times the group count: 5
            // groups give 200 px, and an empty list gives 0.
            height = height + 40;

            // The group is registered as user data, so each handler receives the group of its own
            // row without looking it up.
            commentGroupRowItem.RegisterCallback<ClickEvent, CommentGroupData>(this.groupItemClick, group);
            commentGroupRowItem.RegisterCallback<MouseEnterEvent, CommentGroupData>(this.groupItemMouseEnter, group);
            commentGroupRowItem.RegisterCallback<MouseLeaveEvent, CommentGroupData>(this.groupItemMouseLeave, group);
        }
        Debug.Log("commentGroupList height:" + height.ToString());
        commentGroupList.style.height = new StyleLength(new Length(height, LengthUnit.Pixel));
    }
    
    /**
     * @description 加载备注组
     */
    public void commentGroupListInit()
    {
        StudioSrv.getCommentGroupList((response) =>
        {
            Debug.Log("====== commentGroupListInit: " + response.Text + " ======");
            // Only code 0 replaces the list. Any other code logs the message and leaves the old
            // groups and rows as they were.
            ResultData<CommentGroupListData> result = JsonUtility.FromJson<ResultData<CommentGroupListData>>(response.Text);
            if (result.code == 0)
            {
                groupList.Clear();
                foreach(var groupData in result.data.list){
                    groupList.Add(groupData);
                }
                commentGroupListGen();
            }else{
                Debug.LogError(result.message);
            }
        });
    }

    /**
     * @description 备注组 - 列表 - 点击事件
     */
    public void groupItemClick(ClickEvent evt, CommentGroupData data)
    {
        evt.StopPropagation();
        // The choice is saved and the label updated, but the rows are not rebuilt here. The next
        // click on the mask redraws them with the new selection.
        PlayerPrefs.SetString("studio_interact_group_id", data.id);
        var commentGroupSeled = rootView.Query<Label>("CommentGroupWMSName").First();
        commentGroupSeled.text = data.name ?? "";
        var commentGroupList = rootView.Query<VisualElement>("CommentGroupWMList").First();
        commentGroupList.style.display = DisplayStyle.None;
    }

    /**
     * @description 备注组 - 列表项 - mouseenter - 事件
     */
    public void groupItemMouseEnter(MouseEnterEvent evt, CommentGroupData data)
    {
        evt.StopPropagation();
        var target = evt.target as VisualElement;
        // The event target is the row's mask element, and its parent is the whole row, so "active"
        // is set on the row.
        VisualElement activeWrap = target.parent;
        activeWrap.EnableInClassList("active", true);
    }

    /**
     * @description 备注组 - 列表项 - mouseleave - 事件
     */
    public void groupItemMouseLeave(MouseLeaveEvent evt, CommentGroupData data)
    {
        evt.StopPropagation();
        var target = evt.target as VisualElement;
        VisualElement activeWrap = target.parent;
        // The selected group's row keeps "active" when the pointer leaves it.
        activeWrap.EnableInClassList("active", data.id == PlayerPrefs.GetString("studio_interact_group_id", "1"));
    }
}
