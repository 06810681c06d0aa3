using System;
using System.ComponentModel;
using System.Linq;
using Matrix.Xml;
using Matrix.Xmpp.Base;
using Matrix.Xmpp.Muc;

namespace Matrix.Xmpp.Client;

[ToolboxItem(true)]
public class MucManager : Manager
{
    private readonly FullJidComparer _fullJidComparer = new FullJidComparer();

    public MucManager()
    { }

    /// <summary>
    /// This constructor attaches the client at once. With the parameterless constructor, XmppClient
    /// has to be set before any call, otherwise the send paths throw PropertyNotSetException.
    /// </summary>
    public MucManager(XmppClient xmppClient)
    {
        XmppClient = xmppClient;
    }

    /// <summary>
    ///     MUC Invite message, normal message, received.
    /// </summary>
    public event EventHandler<MessageEventArgs> OnInvite;

    /// <summary>
    ///     MUC DeclineInvite message, normal message, received.
    /// </summary>
    public event EventHandler<MessageEventArgs> OnDeclineInvite;

    /// <summary>
    /// Both mediated invites/declines (the muc#user X element) and direct invitations (the
    /// Conference element) arrive as ordinary messages. This routes them to the matching events.
    /// Nothing is parsed when neither event has a subscriber.
    /// </summary>
    internal override void HandleMessage(object sender, MessageEventArgs e)
    {
        if (OnDeclineInvite != null || OnInvite != null)
        {
            var msg = e.Message;
            if (msg == null)
                return;

            var x          = msg.Element<Muc.User.X>();
            var direct     = msg.Element<Conference>();
            if ((x == null) && (direct == null))
                return;

            // A single message can carry both an invite and a decline. The two flags are computed
            // separately so both events can fire for the same message, invite first.
            bool raiseInvite  = false;
            bool raiseDecline = false;
            if (x != null)
            {
                var invites = x.GetInvites();
                // An X element with an empty invite list does not count as an invitation. This
                // keeps a decline-only X element from raising OnInvite.
                if ((invites != null) && invites.Any())
                    raiseInvite = true;

                if (x.Decline != null)
                    raiseDecline = true;
            }

            // A direct invitation without a room JID is ignored, because there would be no room to
            // join.
            if (direct != null && direct.Jid != null)
                raiseInvite = true;

            // The subscriber is checked again here because only one of the two events needs a
            // subscriber to get past the outer check.
            if (raiseInvite && OnInvite != null)
                XmppClient.InvokeWithEventArgs(OnInvite, this, new MessageEventArgs(msg));

            if (raiseDecline && OnDeclineInvite != null)
                XmppClient.InvokeWithEventArgs(OnDeclineInvite, this, new MessageEventArgs(msg));
        }
    }

    #region Enter, Exit, Presence

    /// <summary>
    ///     Register and join room
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    public void EnterRoom(Jid room, string nickname)
    {
        EnterRoom(room, nickname, null, false);
    }

    /// <summary>
    ///     Register and join room
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    /// <param name="disableHistory">True to disable discussion history transmission</param>
    public void EnterRoom(Jid room, string nickname, bool disableHistory)
    {
        EnterRoom(room, nickname, null, disableHistory);
    }

    /// <summary>
    ///     Register and join room
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    public void EnterRoom(Jid room, string nickname, History history)
    {
        // Entering a room checks the client itself rather than relying on Send. This gives the
        // same PropertyNotSetException as every other send path.
        if (XmppClient is null) throw new PropertyNotSetException(StringTable.smethod_1(674336522));
        XmppClient.SendPresenceStanza(CreateEnterRoomStanza(room, nickname, null, false, history));
    }

    /// <summary>
    ///     Register and join room
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    /// <param name="password">The password for the room (optional)</param>
    public void EnterRoom(Jid room, string nickname, string password, History history)
    {
        if (XmppClient is null) throw new PropertyNotSetException(StringTable.smethod_1(674336522));
        XmppClient.SendPresenceStanza(CreateEnterRoomStanza(room, nickname, password, false, history));
    }

    /// <summary>
    ///     Register and join room
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    /// <param name="password">The password for the room (optional)</param>
    public void EnterRoom(Jid room, string nickname, string password)
    {
        EnterRoom(room, nickname, password, false);
    }

    /// <summary>
    ///     Register and join room
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    /// <param name="password">The password for the room (optional)</param>
    /// <param name="disableHistory">True to disable discussion history transmission</param>
    public void EnterRoom(Jid room, string nickname, string password, bool disableHistory)
    {
        if (XmppClient is null) throw new PropertyNotSetException(StringTable.smethod_1(674336522));
        XmppClient.SendPresenceStanza(CreateEnterRoomStanza(room, nickname, password, disableHistory, null));
    }

    /// <summary>
    ///     Create a the stanza, needed to enter a room.
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    public Presence CreateEnterRoomStanza(Jid room, string nickname)
    {
        return CreateEnterRoomStanza(room, nickname, null, false, null);
    }

    /// <summary>
    ///     Create a the stanza, needed to enter a room.
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    /// <param name="password">The room's password</param>
    public Presence CreateEnterRoomStanza(Jid room, string nickname, string password)
    {
        return CreateEnterRoomStanza(room, nickname, password, false, null);
    }

    /// <summary>
    ///     Create a the stanza, needed to enter a room.
    /// </summary>
    /// <param name="room">The room to join (jid)</param>
    /// <param name="nickname">A nickname of occupant</param>
    /// <param name="password">The room's password</param>
    /// <param name="disableHistory">True to disable discussion history transmission</param>
    public Presence CreateEnterRoomStanza(Jid room, string nickname, string password, bool disableHistory,
        History  history)
    {
        Jid r = new Jid(room.ToString())
        {
            Resource = nickname
        };

        Presence p = new Presence()
        {
            To = r
        };
        // The MUC X element is always added, even with no password or history. This empty element
        // is what marks the presence as a room join rather than a plain presence to the occupant
        // JID.
        var x = new Muc.X();
        if (password != null)
        {
            x.Password = password;
        }

        // Setting MaxCharacters to 0 asks the room to send no discussion history on join.
        if (disableHistory)
        {
            var his = new History
            {
                MaxCharacters = 0
            };
            x.History = his;
        }

        // This check comes after the disableHistory block, so an explicit history object always
        // wins. If both are given, the zero-character history from disableHistory is discarded.
        if (history != null)
        {
            x.History = history;
        }

        p.Add(x);

        return p;
    }

    /// <summary>
    ///     Exit from desired grupchat room
    /// </summary>
    /// <param name="room">The room to exit from</param>
    /// <param name="nickname">The nickname of occupant</param>
    public void ExitRoom(Jid room, string nickname)
    {
        Send(CreateExitRoomStanza(room, nickname));
    }

    /// <summary>
    ///     Create a the stanza, needed to exit a room.
    /// </summary>
    /// <param name="room">The room to exit (jid)</param>
    /// <param name="nickname">The nickname of the occupant</param>
    public Presence CreateExitRoomStanza(Jid room, string nickname)
    {
        // Leaving is addressed to room/nickname, like entering. The unavailable type is what tells
        // the room the occupant is leaving.
        Jid r = new Jid(room.ToString())
        {
            Resource = nickname
        };

        Presence p = new Presence()
        {
            To   = r,
            Type = PresenceType.Unavailable
        };

        return p;
    }

    /// <summary>
    ///     Set your status even if there aren't any nickname changes
    /// </summary>
    /// <param name="room">The room your entered</param>
    /// <param name="show">show can be: away, chat, dnd, xa, or nothing</param>
    public void SendPresence(Jid room, Show show)
    {
        Send(CreatePresence(room, show, null));
    }

    /// <summary>
    ///     Set your status even if there aren't any nickname changes
    /// </summary>
    /// <param name="room">The room your entered</param>
    /// <param name="show">show can be: away, chat, dnd, xa, or nothing</param>
    public void SendPresence(Jid room, Show show, string status)
    {
        Send(CreatePresence(room, show, status));
    }

    /// <summary>
    /// The jid is used as given. For a room presence it should already be the room/nickname
    /// occupant JID, since this method never adds a resource.
    /// </summary>
    internal Presence CreatePresence(Jid jid, Show show, string status)
    {
        Presence p = new Presence()
        {
            To   = jid,
            Show = show
        };

        // A null status leaves the status element out; an empty string is still sent.
        if (status != null)
        {
            p.Status = status;
        }

        return p;
    }

    /// <summary>
    ///     Change your nickname.
    /// </summary>
    /// <param name="room">The room you entered</param>
    /// <param name="nickname">The new nickname</param>
    public void ChangeNickname(Jid room, string nickname)
    {
        // A nickname change is sent as a bare presence to the new occupant JID, with no MUC X
        // element. An X element would make it look like a fresh join.
        Jid jid = new Jid(room.ToString())
        {
            Resource = nickname
        };

        Presence p = new Presence()
        {
            To = jid
        };

        Send(p);
    }

    #endregion Enter, Exit, Presence

    #region Invite, Decline

    public void Invite(Jid to, Jid room)
    {
        Invite([to], room, null);
    }

    public void Invite(Jid to, Jid room, string reason)
    {
        Invite([to], room, reason);
    }

    public void Invite(Jid[] jids, Jid room, string reason)
    {
        Invite(jids, room, reason, null);
    }

    /// <summary>
    /// All invitees go into one X element inside a single message to the room, and the room
    /// forwards each invitation. An empty jids array still sends a message with an empty X element.
    /// </summary>
    public void Invite(Jid[] jids, Jid room, string reason, string thread)
    {
        Message    m = new Message() { To = room };
        Muc.User.X       x = new Muc.User.X();

        foreach (var jid in jids)
        {
            Muc.User.Invite i = new Muc.User.Invite(jid);

            // Reason and thread are copied into every Invite item. Empty strings are treated the
            // same as null and omitted.
            if (!string.IsNullOrEmpty(reason))
                i.Reason = reason;

            if (!string.IsNullOrEmpty(thread))
            {
                // The Continue element carries the thread id, so the invitee can continue an
                // existing one-to-one conversation in the room.
                i.Continue = new Muc.User.Continue(thread);
            }

            x.AddInvite(i);
        }

        m.Add(x);

        Send(m);
    }

    /// <summary>
    ///     Decline an invite.
    /// </summary>
    /// <param name="to">The user that has send the invite</param>
    /// <param name="room">The room the user has invited to.</param>
    public void DeclineInvite(Jid to, Jid room)
    {
        DeclineInvite(to, room, null);
    }

    /// <summary>
    ///     Decline an invite.
    /// </summary>
    /// <param name="to">The user that has send the invite</param>
    /// <param name="room">The room the user has invited to.</param>
    public void DeclineInvite(Jid to, Jid room, string reason)
    {
        // The decline goes to the room, not to the inviter. The room relays it to the JID in
        // Decline.To.
        Muc.User.X    x       = new Muc.User.X();
        Muc.User.Decline decline = new Muc.User.Decline { To = to };

        x.Decline = decline;

        // Only null omits the reason here, so an empty string is still sent. This differs from
        // Invite, which also drops empty strings.
        if (reason != null)
            decline.Reason = reason;

        x.Decline = decline;

        Message m = new Message
        {
            To = room
        };

        m.Add(x);
        Send(m);
    }
    #endregion Invite, Decline

    #region Owner

    /// <summary>
    ///     Destroy a room without redirection or giving a reason.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    public void DestroyRoom(Jid room)
    {
        DestroyRoom(room, null, null, null, null);
    }

    /// <summary>
    ///     Destroy a room without redirection or giving a reason.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="cb">The callback that will be called on response</param>
    public void DestroyRoom(Jid room, EventHandler<IqEventArgs> cb)
    {
        DestroyRoom(room, null, null, cb, null);
    }

    /// <summary>
    ///     Destroy a room without redirection or giving a reason.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="cb">The callback that will be called on response</param>
    /// <param name="state">Custom state object</param>
    public void DestroyRoom(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        DestroyRoom(room, null, null, cb, state);
    }

    /// <summary>
    ///     Destroy a room without a redirection.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="reason">The reason for destroying the room</param>
    public void DestroyRoom(Jid room, string reason)
    {
        DestroyRoom(room, null, reason, null, null);
    }

    /// <summary>
    ///     Destroy a room without a redirection.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="reason">The reason for destroying the room</param>
    /// <param name="cb">The callback that will be called on response</param>
    public void DestroyRoom(Jid room, string reason, EventHandler<IqEventArgs> cb)
    {
        DestroyRoom(room, null, reason, cb, null);
    }

    /// <summary>
    ///     Destroy a room without a redirection.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="reason">The reason for destroying the room</param>
    /// <param name="cb">The callback that will be called on response</param>
    /// <param name="state">Custom state object</param>
    public void DestroyRoom(Jid room, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        DestroyRoom(room, null, reason, cb, state);
    }

    /// <summary>
    ///     Destroy a room without giving a reason.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="alternativeRoom">The room to redirect occupants to (can be null)</param>
    public void DestroyRoom(Jid room, Jid alternativeRoom)
    {
        DestroyRoom(room, alternativeRoom, null, null, null);
    }

    /// <summary>
    ///     Destroy a room without giving a reason.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="alternativeRoom">The room to redirect occupants to (can be null)</param>
    /// <param name="cb">The callback that will be called on response</param>
    public void DestroyRoom(Jid room, Jid alternativeRoom, EventHandler<IqEventArgs> cb)
    {
        DestroyRoom(room, alternativeRoom, null, cb, null);
    }

    /// <summary>
    ///     Destroy a room without giving a reason.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="alternativeRoom">The room to redirect occupants to (can be null)</param>
    /// <param name="cb">The callback that will be called on response</param>
    /// <param name="state">Custom state object</param>
    public void DestroyRoom(Jid room, Jid alternativeRoom, EventHandler<IqEventArgs> cb, object state)
    {
        DestroyRoom(room, alternativeRoom, null, cb, state);
    }

    /// <summary>
    ///     Destroy a room, give a reason and the use can be redirected to an alternativeRoom.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="alternativeRoom">The room to redirect occupants to (can be null)</param>
    /// <param name="reason">The reason for destroying the room</param>
    public void DestroyRoom(Jid room, Jid alternativeRoom, string reason)
    {
        DestroyRoom(room, alternativeRoom, reason, null, null);
    }

    /// <summary>
    ///     Destroy a room, give a reason and the use can be redirected to an alternativeRoom.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="alternativeRoom">The room to redirect occupants to (can be null)</param>
    /// <param name="reason">The reason for destroying the room</param>
    /// <param name="cb">The callback that will be called on response</param>
    public void DestroyRoom(Jid room, Jid alternativeRoom, string reason, EventHandler<IqEventArgs> cb)
    {
        DestroyRoom(room, alternativeRoom, reason, cb, null);
    }

    /// <summary>
    ///     Destroy a room, give a reason and the use can be redirected to an alternativeRoom.
    /// </summary>
    /// <param name="room">The room to destroy</param>
    /// <param name="alternativeRoom">The room to redirect occupants to (can be null)</param>
    /// <param name="reason">The reason for destroying the room</param>
    /// <param name="cb">The callback that will be called on response</param>
    /// <param name="state">Custom state object</param>
    public void DestroyRoom(Jid room, Jid alternativeRoom, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        SendIq(CreateDestroyRoomIq(room, alternativeRoom, reason), cb, state);
    }

    /// <summary>
    /// Destroying needs the owner namespace with type set. The Destroy element is always present,
    /// even when it has no alternative venue or reason.
    /// </summary>
    internal Iq CreateDestroyRoomIq(Jid room, Jid alternativeRoom, string reason)
    {
        Muc.Owner.OwnerIq oiq = new Muc.Owner.OwnerIq
        {
            Type = IqType.Set,
            To   = room
        };

        Muc.Owner.Destroy d = new Muc.Owner.Destroy();

        // When given, the alternative room becomes the Destroy element's jid, the venue occupants
        // are pointed to.
        if (alternativeRoom != null)
            d.Jid = alternativeRoom;

        if (reason != null)
            d.Reason = reason;

        oiq.OwnerQuery.Add(d);

        return oiq;
    }

    #endregion Owner

    #region Direct Invites

    /// <summary>
    ///     Invite a user even when the room is not members only. Instead of invitation message the mediated service will
    ///     return a error and provide an “alternate venue” using the
    ///     http://jabber.org/protocol/muc#user namespace and the mediated invitation will be attempted as well.
    /// </summary>
    /// <param name="to">The user that you want to invite</param>
    /// <param name="room">The room to invite to</param>
    /// <exception cref="XmppException"></exception>
    /// <exception cref="PropertyNotSetException"></exception>
    public void DirectInvite(Jid to, Jid room)
    {
        DirectInvite([to], room, null, null);
    }

    /// <summary>
    ///     Invite a user even when the room is not members only. Instead of invitation message the mediated service will
    ///     return a error and provide an “alternate venue” using the
    ///     http://jabber.org/protocol/muc#user namespace and the mediated invitation will be attempted as well.
    /// </summary>
    /// <param name="to">The user that you want to invite</param>
    /// <param name="room">The room to invite to</param>
    /// <param name="reason">The reason for the invitation</param>
    /// <exception cref="XmppException"></exception>
    /// <exception cref="PropertyNotSetException"></exception>
    public void DirectInvite(Jid to, Jid room, string reason)
    {
        DirectInvite([to], room, reason, null);
    }

    /// <summary>
    ///     Invite a user even when the room is not members only. Instead of invitation message the mediated service will
    ///     return a error and provide an “alternate venue” using the
    ///     http://jabber.org/protocol/muc#user namespace and the mediated invitation will be attempted as well.
    /// </summary>
    public void DirectInvite(Jid to, Jid room, string reason, string password)
    {
        DirectInvite([to], room, reason, password);
    }

    /// <summary>
    ///     Invite a user even when the room is not members only.
    /// </summary>
    /// <seealso cref="DirectInvite(Jid, Jid)" />
    public void DirectInvite(Jid[] jids, Jid room)
    {
        DirectInvite(jids, room, null, null);
    }

    /// <summary>
    ///     Invite a user even when the room is not members only.
    /// </summary>
    /// <seealso cref="DirectInvite(Jid, Jid, string)" />
    public void DirectInvite(Jid[] jids, Jid room, string reason)
    {
        DirectInvite(jids, room, reason, null);
    }

    /// <summary>
    ///     Invite a user even when the room is not members only.
    /// </summary>
    /// <seealso cref="DirectInvite(Jid, Jid, string, string)" />
    public void DirectInvite(Jid[] jids, Jid room, string reason, string password)
    {
        // Direct invitations are sent one message per invitee, straight to the invitee rather than
        // through the room. For n JIDs, n messages are sent, and a failure part way leaves the
        // earlier ones already sent.
        Conference c;
        Message    m;
        foreach (var jid in jids)
        {
            m = new Message
            {
                To = jid
            };

            // A new Conference is built for each recipient so that no element instance is attached
            // to more than one message.
            c = new Conference(room);

            if (!string.IsNullOrEmpty(reason))
                c.Reason = reason;

            // Empty passwords and reasons are omitted, the same as null.
            if (!string.IsNullOrEmpty(password))
                c.Password = password;

            m.Add(c);

            Send(m);
        }
    }

    /// <summary>
    ///     Change the room subject
    /// </summary>
    /// <param name="room">The room you want to change the subject for</param>
    /// <param name="newSubject">The new subject</param>
    public void ChangeSubject(Jid room, string newSubject)
    {
        // The subject is changed by a groupchat-type message to the bare room. Whether it succeeds
        // depends on the sender's rights in the room; no reply is tracked.
        Message m = new Message()
        {
            Type    = MessageType.GroupChat,
            To      = room,
            Subject = newSubject
        };

        Send(m);
    }

    #endregion Direct Invites

    #region Administrative Use Cases (History, Kick, Ban, ...)

    public void KickUser(Jid room, string nickname)
    {
        // Kicking is a role change to None by nickname. It affects only the current occupant
        // session, unlike a ban.
        ChangeRole(Role.None, room, nickname, null, null, null);
    }

    public void KickUser(Jid room, string nickname, EventHandler<IqEventArgs> cb)
    {
        ChangeRole(Role.None, room, nickname, null, cb, null);
    }

    public void KickUser(Jid room, string nickname, EventHandler<IqEventArgs> cb, object state)
    {
        ChangeRole(Role.None, room, nickname, null, cb, state);
    }

    public void KickUser(Jid room, string nickname, string reason)
    {
        ChangeRole(Role.None, room, nickname, reason, null, null);
    }

    public void KickUser(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb)
    {
        ChangeRole(Role.None, room, nickname, reason, cb, null);
    }

    public void KickUser(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        ChangeRole(Role.None, room, nickname, reason, cb, state);
    }

    public void BanUser(Jid room, Jid user)
    {
        // Banning sets the outcast affiliation by bare user JID, so it outlasts the session and
        // nickname changes.
        ChangeAffiliation(Affiliation.Outcast, room, user, null, null, null, null);
    }

    public void BanUser(Jid room, Jid user, EventHandler<IqEventArgs> cb)
    {
        ChangeAffiliation(Affiliation.Outcast, room, user, null, null, cb, null);
    }

    public void BanUser(Jid room, Jid user, EventHandler<IqEventArgs> cb, object state)
    {
        ChangeAffiliation(Affiliation.Outcast, room, user, null, null, cb, state);
    }

    public void BanUser(Jid room, Jid user, string reason)
    {
        ChangeAffiliation(Affiliation.Outcast, room, user, null, reason, null, null);
    }

    public void BanUser(Jid room, Jid user, string reason, EventHandler<IqEventArgs> cb)
    {
        ChangeAffiliation(Affiliation.Outcast, room, user, null, reason, cb, null);
    }

    public void BanUser(Jid room, Jid user, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        ChangeAffiliation(Affiliation.Outcast, room, user, null, reason, cb, state);
    }
    #endregion

    #region Owners Queries

    public void RequestAdminList(Jid room)
    {
        RequestAdminList(room, null, null);
    }

    public void RequestAdminList(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestAdminList(room, cb, null);
    }

    public void RequestAdminList(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        RequestAffiliationList(Affiliation.Admin, room, cb, state);
    }

    public void RequestBanList(Jid room)
    {
        RequestBanList(room, null, null);
    }

    public void RequestBanList(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestBanList(room, cb, null);
    }

    public void RequestBanList(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        RequestAffiliationList(Affiliation.Outcast, room, cb, state);
    }

    public void RequestMemberList(Jid room)
    {
        RequestMemberList(room, null, null);
    }

    public void RequestMemberList(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestMemberList(room, cb, null);
    }

    public void RequestMemberList(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        RequestAffiliationList(Affiliation.Member, room, cb, state);
    }

    public void RequestModeratorList(Jid room)
    {
        RequestModeratorList(room, null, null);
    }

    public void RequestModeratorList(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestModeratorList(room, cb, null);
    }

    public void RequestModeratorList(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        // Moderators are a role, not an affiliation, so this list is requested by role.
        RequestRoleList(Role.Moderator, room, cb, state);
    }

    public void RequestOwnerList(Jid room)
    {
        RequestOwnerList(room, null, null);
    }

    public void RequestOwnerList(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestOwnerList(room, cb, null);
    }

    public void RequestOwnerList(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        RequestAffiliationList(Affiliation.Owner, room, cb, state);
    }

    public void RequestVoiceList(Jid room)
    {
        RequestVoiceList(room, null, null);
    }

    public void RequestVoiceList(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestVoiceList(room, cb, null);
    }

    public void RequestVoiceList(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        // The voice list is the list of occupants with the participant role.
        RequestRoleList(Role.Participant, room, cb, state);
    }
    #endregion

    #region Admin Queries

    /// <summary>
    ///     Grant (or change) voice to the user.
    /// </summary>
    public void GrantVoice(Jid room, string nickname)
    {
        GrantVoice(room, nickname, null, null, null);
    }

    /// <summary>
    ///     Grant (or change) voice to the user.
    /// </summary>
    public void GrantVoice(Jid room, string nickname, EventHandler<IqEventArgs> cb)
    {
        GrantVoice(room, nickname, null, cb, null);
    }

    /// <summary>
    ///     Grant (or change) voice to the user.
    /// </summary>
    public void GrantVoice(Jid room, string nickname, EventHandler<IqEventArgs> cb, object state)
    {
        GrantVoice(room, nickname, null, cb, state);
    }

    /// <summary>
    ///     Grant (or change) voice to the user.
    /// </summary>
    public void GrantVoice(Jid room, string nickname, string reason)
    {
        GrantVoice(room, nickname, reason, null, null);
    }

    /// <summary>
    ///     Grant (or change) voice to the user.
    /// </summary>
    public void GrantVoice(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb)
    {
        GrantVoice(room, nickname, reason, cb, null);
    }

    /// <summary>
    ///     Grant (or change) voice to the user.
    /// </summary>
    public void GrantVoice(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        // Voice is granted by raising the role to participant. RevokeVoice lowers it to visitor.
        ChangeRole(Role.Participant, room, nickname, reason, cb, state);
    }

    /// <summary>
    ///     Grant admin privileges
    /// </summary>
    public void GrantAdminPrivileges(Jid room, Jid user)
    {
        GrantAdminPrivileges(room, user, null, null, null);
    }

    /// <summary>
    ///     Grant admin privileges
    /// </summary>
    public void GrantAdminPrivileges(Jid room, Jid user, EventHandler<IqEventArgs> cb)
    {
        GrantAdminPrivileges(room, user, cb, null);
    }

    /// <summary>
    ///     Grant admin privileges
    /// </summary>
    public void GrantAdminPrivileges(Jid room, Jid user, EventHandler<IqEventArgs> cb, object state)
    {
        GrantAdminPrivileges(room, user, null, cb, state);
    }

    /// <summary>
    ///     Grant admin privileges
    /// </summary>
    public void GrantAdminPrivileges(Jid room, Jid user, string reason)
    {
        GrantAdminPrivileges(room, user, reason, null, null);
    }

    /// <summary>
    ///     Grant admin privileges
    /// </summary>
    public void GrantAdminPrivileges(Jid room, Jid user, string reason, EventHandler<IqEventArgs> cb)
    {
        GrantAdminPrivileges(room, user, reason, cb, null);
    }

    /// <summary>
    ///     Grant admin privileges
    /// </summary>
    public void GrantAdminPrivileges(Jid room, Jid user, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        // This resolves to the overload taking a JID and a reason, so the user is identified by
        // JID and no nickname is sent.
        ChangeAffiliation(Affiliation.Admin, room, user, reason, cb, state);
    }

    /// <summary>
    ///     Grant membership to a room.
    /// </summary>
    public void GrantMembership(Jid room, Jid user)
    {
        GrantMembership(room, user, null, null, null);
    }

    /// <summary>
    ///     Grant membership to a room.
    /// </summary>
    public void GrantMembership(Jid room, string nickname)
    {
        GrantMembership(room, nickname, null, null, null);
    }

    /// <summary>
    ///     Grant membership to a room.
    /// </summary>
    public void GrantMembership(Jid room, string nickname, string reason)
    {
        GrantMembership(room, nickname, reason, null, null);
    }
    /// <summary>
    ///     Grant membership to a room for a jid
    /// </summary>
    /// <param name="room">Room Jid</param>
    /// <param name="user">Jid to grant Membership</param>
    /// <param name="reason">Optional reason</param>
    public void GrantMembership(Jid room, Jid user, string reason)
    {
        GrantMembership(room, user, reason, null, null);
    }

    /// <summary>
    ///     Grant membership to a room.
    /// </summary>
    public void GrantMembership(Jid room, Jid user, string reason, EventHandler<IqEventArgs> cb)
    {
        GrantMembership(room, user, reason, cb, null);
    }

    /// <summary>
    ///     Grant membership to a room.
    /// </summary>
    public void GrantMembership(Jid room, Jid user, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        ChangeAffiliation(Affiliation.Member, room, user, null, reason, cb, state);
    }

    /// <summary>
    ///     Grant membership to a room.
    /// </summary>
    public void GrantMembership(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb)
    {
        GrantMembership(room, nickname, reason, cb, null);
    }

    /// <summary>
    ///     Grant membership to a room.
    /// </summary>
    public void GrantMembership(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        // This resolves to the nickname overload, so the user JID is null and the item carries
        // only the nickname.
        ChangeAffiliation(Affiliation.Member, room, nickname, reason, cb, state);
    }

    /// <summary>
    ///     Revoke voice.
    /// </summary>
    public void RevokeVoice(Jid room, string nickname)
    {
        RevokeVoice(room, nickname, null, null, null);
    }

    /// <summary>
    ///     Revoke voice.
    /// </summary>
    public void RevokeVoice(Jid room, string nickname, EventHandler<IqEventArgs> cb)
    {
        RevokeVoice(room, nickname, null, cb, null);
    }

    /// <summary>
    ///     Revoke voice.
    /// </summary>
    public void RevokeVoice(Jid room, string nickname, EventHandler<IqEventArgs> cb, object state)
    {
        RevokeVoice(room, nickname, null, cb, state);
    }

    /// <summary>
    ///     Revoke voice.
    /// </summary>
    public void RevokeVoice(Jid room, string nickname, string reason)
    {
        RevokeVoice(room, nickname, reason, null, null);
    }

    /// <summary>
    ///     Revoke voice.
    /// </summary>
    public void RevokeVoice(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb)
    {
        RevokeVoice(room, nickname, reason, cb, null);
    }

    /// <summary>
    ///     Revoke voice.
    /// </summary>
    public void RevokeVoice(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        ChangeRole(Role.Visitor, room, nickname, reason, cb, state);
    }

    /// <summary>
    ///     Revoke membership.
    /// </summary>
    public void RevokeMembership(Jid room, string nickname)
    {
        RevokeMembership(room, nickname, null, null, null);
    }

    /// <summary>
    ///     Revoke membership.
    /// </summary>
    public void RevokeMembership(Jid room, string nickname, EventHandler<IqEventArgs> cb)
    {
        RevokeMembership(room, nickname, null, cb);
    }

    /// <summary>
    ///     Revoke membership.
    /// </summary>
    public void RevokeMembership(Jid room, string nickname, EventHandler<IqEventArgs> cb, object state)
    {
        RevokeMembership(room, nickname, null, cb, state);
    }

    /// <summary>
    ///     Revoke membership.
    /// </summary>
    public void RevokeMembership(Jid room, string nickname, string reason)
    {
        RevokeMembership(room, nickname, reason, null, null);
    }

    /// <summary>
    ///     Revoke membership.
    /// </summary>
    public void RevokeMembership(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb)
    {
        RevokeMembership(room, nickname, reason, cb, null);
    }

    /// <summary>
    ///     Revoke membership.
    /// </summary>
    public void RevokeMembership(Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb, object state)
    {
        // Membership is revoked by setting the affiliation to None.
        ChangeAffiliation(Affiliation.None, room, nickname, reason, cb, state);
    }
    #endregion

    #region Configuration Queries

    public void RequestRoomConfiguration(Jid room)
    {
        RequestRoomConfiguration(room, null, null);
    }

    /// <param name="cb">The callback that will be called on response</param>
    public void RequestRoomConfiguration(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestRoomConfiguration(room, cb, null);
    }

    /// <param name="cb">The callback that will be called on response</param>
    /// <param name="state">Custom state object</param>
    public void RequestRoomConfiguration(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        Iq iq = CreateConfigurationRequestStanza(room);
        SendIq(iq, cb, state);
    }

    /// <summary>
    /// A get on the owner namespace with an empty query asks the room to return its configuration
    /// form.
    /// </summary>
    private Iq CreateConfigurationRequestStanza(Jid room)
    {
        Muc.Owner.OwnerIq oiq = new Muc.Owner.OwnerIq
        {
            Type = IqType.Get,
            To   = room
        };

        return oiq;
    }

    public void SubmitRoomConfiguration(Jid room, Matrix.Xmpp.XData.Data xdata)
    {
        SubmitRoomConfiguration(room, xdata, null, null);
    }

    /// <param name="cb">The callback that will be called on response</param>
    public void SubmitRoomConfiguration(Jid room, Matrix.Xmpp.XData.Data xdata, EventHandler<IqEventArgs> cb)
    {
        SubmitRoomConfiguration(room, xdata, cb, null);
    }

    /// <param name="cb">The callback that will be called on response</param>
    /// <param name="state">Custom state object</param>
    public void SubmitRoomConfiguration(Jid room, Matrix.Xmpp.XData.Data xdata, EventHandler<IqEventArgs> cb,
        object                              state)
    {
        Iq iq = CreateSubmitConfigurationIq(room, xdata);
        SendIq(iq, cb, state);
    }

    internal Iq CreateSubmitConfigurationIq(Jid room, Matrix.Xmpp.XData.Data data)
    {
        Muc.Owner.OwnerIq oiq = new Muc.Owner.OwnerIq
        {
            Type = IqType.Set,
            To   = room
        };

        // The submitted form replaces the query's data form. The caller is expected to pass a form
        // of submit type filled from the form obtained by RequestRoomConfiguration.
        oiq.OwnerQuery.XData = data;

        return oiq;
    }

    public void RequestInstantRoom(Jid room)
    {
        RequestInstantRoom(room, null, null);
    }

    public void RequestInstantRoom(Jid room, EventHandler<IqEventArgs> cb)
    {
        RequestInstantRoom(room, cb, null);
    }

    public void RequestInstantRoom(Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        Iq iq = CreateInstantRoomStanza(room);
        SendIq(iq, cb, state);
    }

    private Iq CreateInstantRoomStanza(Jid room)
    {
        Muc.Owner.OwnerIq oiq = new Muc.Owner.OwnerIq
        {
            Type = IqType.Set,
            To   = room
        };

        // an empty form indicates to accept default settings.
        oiq.OwnerQuery.Add(new Matrix.Xmpp.XData.Data(Matrix.Xmpp.XData.FormType.Submit));

        return oiq;
    }
    #endregion

    #region Modifications

    /// <summary>
    /// The items are sent in one admin set request, so several role or affiliation changes go out
    /// together.
    /// </summary>
    public void ModifyList(Jid room, Muc.Admin.Item[] items)
    {
        ModifyList(room, items, null, null);
    }

    public void ModifyList(Jid room, Muc.Admin.Item[] items, EventHandler<IqEventArgs> cb)
    {
        ModifyList(room, items, cb, null);
    }

    public void ModifyList(Jid room, Muc.Admin.Item[] items, EventHandler<IqEventArgs> cb, object state)
    {
        Iq iq = CreateModifyListStanza(room, items);
        SendIq(iq, cb, state);
    }

    private Iq CreateModifyListStanza(Jid room, Muc.Admin.Item[] item)
    {
        Muc.Admin.AdminIq aiq = new Muc.Admin.AdminIq
        {
            To   = room,
            Type = IqType.Set
        };

        aiq.AdminQuery.AddItems(item);

        return aiq;
    }

    /// <summary>
    /// Requests that expect a reply go through the IQ filter, so the callback and state are matched
    /// to the response. A null callback still sends the request.
    /// </summary>
    private void SendIq(Iq iq, EventHandler<IqEventArgs> cb, object state)
    {
        if (XmppClient is not null)
        {
            XmppClient.IqFilter.SendIq(iq, cb, state);
        }
        else
            throw new PropertyNotSetException(StringTable.smethod_1(674336522));
    }

    /// <summary>
    /// Messages and presences are sent fire-and-forget, with no reply tracking. Both paths throw
    /// when no client has been assigned.
    /// </summary>
    private void Send(XmppXElement xmppXElement)
    {
        if (XmppClient != null)
        {
            XmppClient.Send(xmppXElement);
        }
        else
            throw new PropertyNotSetException(StringTable.smethod_1(674336522));
    }
    #endregion

    #region Helper methods

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeRole(Role role, Jid room, string nickname)
    {
        ChangeRole(role, room, nickname, null, null, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeRole(Role role, Jid room, string nickname, EventHandler<IqEventArgs> cb)
    {
        ChangeRole(role, room, nickname, null, cb, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeRole(Role role, Jid room, string nickname, EventHandler<IqEventArgs> cb, object state)
    {
        ChangeRole(role, room, nickname, null, cb, state);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeRole(Role role, Jid room, string nickname, string reason)
    {
        ChangeRole(role, room, nickname, reason, null, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeRole(Role role, Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb)
    {
        ChangeRole(role, room, nickname, reason, cb, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeRole(Role role, Jid room, string nickname, string reason, EventHandler<IqEventArgs> cb,
        object                 state)
    {
        Iq iq = CreateChangeRoleStanza(role, room, nickname, reason);
        SendIq(iq, cb, state);
    }

    /// <summary>
    /// The occupant is addressed by nickname because roles belong to the current session. An empty
    /// nickname is left out and not sent as an empty attribute.
    /// </summary>
    private Iq CreateChangeRoleStanza(Role role, Jid room, string nickname, string reason)
    {
        Muc.Admin.AdminIq aiq = new Muc.Admin.AdminIq
        {
            To   = room,
            Type = IqType.Set
        };

        Muc.Admin.Item item = new Muc.Admin.Item
        {
            Role = role
        };

        if (!string.IsNullOrEmpty(nickname))
            item.Nickname = nickname;

        if (!string.IsNullOrEmpty(reason))
            item.Reason = reason;

        aiq.AdminQuery.AddItem(item);

        return aiq;
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, Jid user, string reason)
    {
        ChangeAffiliation(affiliation, room, user, null, reason, null, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, Jid user, string reason,
        EventHandler<IqEventArgs> cb)
    {
        ChangeAffiliation(affiliation, room, user, null, reason, cb, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, Jid user, string reason,
        EventHandler<IqEventArgs>  cb, object state)
    {
        ChangeAffiliation(affiliation, room, user, null, reason, cb, state);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, string nickname, string reason)
    {
        ChangeAffiliation(affiliation, room, null, nickname, reason, null, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, string nickname, string reason,
        EventHandler<IqEventArgs> cb)
    {
        ChangeAffiliation(affiliation, room, null, nickname, reason, cb, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, string nickname, string reason,
        EventHandler<IqEventArgs>  cb, object state)
    {
        ChangeAffiliation(affiliation, room, null, nickname, reason, cb, state);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, Jid user, string nickname, string reason)
    {
        ChangeAffiliation(affiliation, room, user, nickname, reason, null, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, Jid user, string nickname, string reason,
        EventHandler<IqEventArgs> cb)
    {
        ChangeAffiliation(affiliation, room, user, nickname, reason, cb, null);
    }

    /// <summary>
    ///     Helper method for banning/kicking user
    /// </summary>
    public void ChangeAffiliation(Affiliation affiliation, Jid room, Jid user, string nickname, string reason,
        EventHandler<IqEventArgs>  cb, object state)
    {
        Iq iq = CreateChangeAffiliationStanza(affiliation, room, user, nickname, reason);
        SendIq(iq, cb, state);
    }

    /// <summary>
    /// The user JID and the nickname are each optional. The public overloads pass one of them as
    /// null, and both may be set when the caller supplies both.
    /// </summary>
    private Iq CreateChangeAffiliationStanza(Affiliation affiliation, Jid room, Jid user, string nickname,
        string                                           reason)
    {
        Muc.Admin.AdminIq aiq = new Muc.Admin.AdminIq
        {
            To   = room,
            Type = IqType.Set
        };

        Muc.Admin.Item item = new Muc.Admin.Item
        {
            Affiliation = affiliation
        };

        if (user != null)
            item.Jid = user;

        // Empty strings are omitted the same way as null for nickname and reason.
        if (!string.IsNullOrEmpty(nickname))
            item.Nickname = nickname;

        if (!string.IsNullOrEmpty(reason))
            item.Reason = reason;

        aiq.AdminQuery.AddItem(item);

        return aiq;
    }


    private void RequestAffiliationList(Affiliation affiliation, Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        Iq iq = CreateAffiliationRequestStanza(affiliation, room);
        SendIq(iq, cb, state);
    }

    private void RequestRoleList(Role role, Jid room, EventHandler<IqEventArgs> cb, object state)
    {
        Iq iq = CreateRoleRequestStanza(role, room);
        SendIq(iq, cb, state);
    }

    /// <summary>
    /// A get with a single item carrying only the affiliation asks the room to list every user with
    /// that affiliation.
    /// </summary>
    private Iq CreateAffiliationRequestStanza(Affiliation affiliation, Jid room)
    {
        Muc.Admin.AdminIq aiq = new Muc.Admin.AdminIq
        {
            To   = room,
            Type = IqType.Get
        };

        aiq.AdminQuery.AddItem(new Muc.Admin.Item(affiliation));

        return aiq;
    }

    /// <summary>
    /// A get with a single item carrying only the role asks the room to list every occupant with
    /// that role.
    /// </summary>
    private Iq CreateRoleRequestStanza(Role role, Jid room)
    {
        Muc.Admin.AdminIq aiq = new Muc.Admin.AdminIq
        {
            To   = room,
            Type = IqType.Get
        };

        aiq.AdminQuery.AddItem(new Muc.Admin.Item(role));

        return aiq;
    }
    #endregion
}
