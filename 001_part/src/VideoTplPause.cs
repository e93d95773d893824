/*
 * A left click on this object pauses the Unity VideoPlayer on RIVideoTpl under VideoTemplate and
 * shows the RIVideoTplPlay object; other mouse buttons are ignored.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.EventSystems;

public class VideoTplPause : MonoBehaviour, IPointerClickHandler
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void OnPointerClick(PointerEventData pointerEventData)
    {
        if (pointerEventData.button == PointerEventData.InputButton.Left)
        {
            ((VideoPlayer)VideoTplDetailContainer.FindDeepChild(GameObject.Find("VideoTemplate"), "RIVideoTpl").gameObject.GetComponent(typeof(VideoPlayer))).Pause();
            // Both lookups go through FindDeepChild, so a missing name throws.
            VideoTplDetailContainer.FindDeepChild(GameObject.Find("VideoTemplate"), "RIVideoTplPlay").gameObject.SetActive(true);
        }   
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
