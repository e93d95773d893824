/*
 * Plain data holder pairing an integer type code with a title string.
 */
using UnityEngine.UIElements;

public class OnDemandPopInfo
{
    public int type;
    public string title;
}
