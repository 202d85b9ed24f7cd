/*
 * Plain data record for one friend, with id, name and two follow flags.
 */
using UnityEngine;

public class FriendItem
{
    public int Id;
    public string Name;
    public bool Following;
    public bool Followed;
}
