using System.Collections.Generic;

/// <summary>
/// A friend, or a player who asked to be one (IsInvite), made from the server's dictionaries:
/// "no" (ulong), "name" (string), "roleID" (ushort), "online" (byte), "invite" (byte) and, in a
/// one-friend update, "msg" (string), a chat message from that friend.
/// </summary>
public class Friend
{
    public ulong No;
    public string Name;
    public string HeadIcon;
    public bool IsInvite;
    public bool IsOnline;
    public bool HaveNewMsg;
    public List<ChatMsgItem> Msgs;

    public void AddChatContent(ulong no, string msg)
    {
        if (Msgs == null)
        {
            Msgs = new List<ChatMsgItem>();
        }
        Msgs.Add(new ChatMsgItem { No = no, Msg = msg });
    }

    public void Create(Dictionary<string, object> dict)
    {
        Refresh(dict);
    }

    public void Refresh(Dictionary<string, object> dict)
    {
        No = (ulong)dict["no"];
        Name = (string)dict["name"];
        HeadIcon = ((ushort)dict["roleID"]).ToString();
        IsOnline = (byte)dict["online"] == 1;
        IsInvite = (byte)dict["invite"] == 1;
        object msg;
        if (dict.TryGetValue("msg", out msg) && !string.IsNullOrEmpty(msg as string))
        {
            AddChatContent(No, (string)msg);
            HaveNewMsg = true;
        }
    }
}
