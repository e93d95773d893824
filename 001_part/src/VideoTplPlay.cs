/*
 * A left click on this object plays the Unity VideoPlayer on RIVideoTpl under VideoTemplate and
 * hides the RIVideoTplPlay object; other mouse buttons are ignored.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.EventSystems;

public class VideoTplPlay : MonoBehaviour, IPointerClickHandler
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void OnPointerClick(PointerEventData pointerEventData)
    {
        if (pointerEventData.button == PointerEventData.InputButton.Left)
        {
            ((VideoPlayer)VideoTplDetailContainer.FindDeepChild(GameObject.Find("VideoTemplate"), "RIVideoTpl").gameObject.GetComponent(typeof(VideoPlayer))).Play();
            // Hiding it here undoes what VideoTplPause shows on pause.
            VideoTplDetailContainer.FindDeepChild(GameObject.Find("VideoTemplate"), "RIVideoTplPlay").gameObject.SetActive(false);
        }   
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
