/*
 * On Go, runs the base handling, sends the entered text to UIFriendList as a player search, then
 * hides the box.
 */
using UnityEngine;

public class UIFriendSearchbox : UISearchbox
{
    [SerializeField]
    private UIFriendList m_friendList;

    protected override void OnButtonGo()
    {
        base.OnButtonGo();
        this.m_friendList.SearchAndUpdate(this.SearchText);
        this.Enable(false);
    }
}
