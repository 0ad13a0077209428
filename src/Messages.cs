/*
 * The HUD text of a frame. Scripts add lines each Update after Clear, and Draw places them by kind:
 * tool lines down the left, player lines along the top, important lines at the top centre and the
 * centred lines in the middle of the screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum MessageKind {
    Tool,
    Warning,
    Important,
    PlayerInfo,
    Centred,
    SubCentred,
}

public enum MessageChannel {
    None,
    BlockPlaceError,
}

public class Messages {
    private class Message {
        public string text;
        public MessageKind kind;
        public MessageChannel channel;
        public float until;
        public GUIStyle style;
    }

    private List<Message> messages = new List<Message>();
    private Dictionary<MessageKind, GUIStyle> styles = new Dictionary<MessageKind, GUIStyle>();

    public void Start() {
        foreach (MessageKind kind in Enum.GetValues(typeof(MessageKind))) {
            styles[kind] = new GUIStyle("message " + kind.ToString().ToLower());
        }
    }

    /// <summary>
    /// A message on a channel replaces the one before it there; time is how many seconds it outlives
    /// the next Clear.
    /// </summary>
    public void Add(string text, MessageKind kind = MessageKind.Tool, MessageChannel channel = MessageChannel.None, float time = 0, GUIStyle style = null) {
        if (channel != MessageChannel.None) {
            messages.RemoveAll(m => m.channel == channel);
        }
        messages.Add(new Message() { text = text, kind = kind, channel = channel, until = Time.realtimeSinceStartup + time, style = style });
    }

    public void Clear() {
        messages.RemoveAll(m => m.until <= Time.realtimeSinceStartup);
    }

    public void Draw() {
        int tool = 0, info = 0, top = 0, sub = 0;
        foreach (Message m in messages) {
            Rect rect;
            switch (m.kind) {
                case MessageKind.Tool:
                    rect = new Rect(10, 10 + 20 * tool++, 300, 20);
                    break;
                case MessageKind.PlayerInfo:
                    rect = new Rect(320 + 250 * info++, 10, 250, 20);
                    break;
                case MessageKind.Centred:
                    rect = new Rect(Screen.width / 2 - 200, Screen.height / 2 - 40, 400, 40);
                    break;
                case MessageKind.SubCentred:
                    rect = new Rect(Screen.width / 2 - 200, Screen.height / 2 + 20 * sub++, 400, 20);
                    break;
                default:
                    rect = new Rect(Screen.width / 2 - 150, 40 + 20 * top++, 300, 20);
                    break;
            }
            GUI.Label(rect, m.text, m.style ?? styles[m.kind]);
        }
    }
}
