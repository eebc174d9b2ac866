using System.Collections.Generic;
using UnityEngine;

public class MessageManager : MonoBehaviour {
    // Variables
    public int maxVisibleMessages; // Amount of maximum messages that can be visible at the same time
    public float minTime; // Minimum time for the message to live (the timer starts after the message is wholy in the view)
    public float extraTimePerLetter; // Additional time per letter of the message
    public float transitionSpeed; // Speed for moving to the other messages
    public GameObject messagePrefab; // Prefab for spawning messages
    private List<Message> messages; // List of all Messages that are displayed right now
    private Queue<Message> messagesWaiting; // Queue for the messages that are waiting for a message to die
    private List<Message> toRemove; // List of messages that need to be removed
    private Stack<Message> messagePool; // Pool for all the messages

    private static MessageManager instance;
    public static bool isActive {
        get {
            return instance != null;
        }
    }
    public static MessageManager Instance {
        get {
            if(instance == null) {
                instance = FindObjectOfType(typeof(MessageManager)) as MessageManager;

                if(instance == null) {
                    Debug.LogError("The scene doesn't have a MessageManager object");
                }
            }

            return instance;
        }
    }
    public static void SetInstance(MessageManager mm){
        instance=mm;
    }

    // Initializes Lists
    void Start() {
        messages = new List<Message>();
        messagesWaiting = new Queue<Message>();
        toRemove = new List<Message>();
        messagePool = new Stack<Message>();
    }

    // Adds a new message to be displayed
    public void AddMessage(string text) {
        // Go through all messages that are currently being displayed and check if the message is not already being displayed
        for (int i = 0; i < messages.Count; i++) {
        	if(messages[i].CompareMessage(text)) {
        		return;
        	}
        }

        // Go through the queue and check if the Message is already in the queue and wait to be displayed
        Queue<Message>.Enumerator messageEnum = messagesWaiting.GetEnumerator();
        while(messageEnum.MoveNext()) {
            if(messageEnum.Current.CompareMessage(text)) {
                return;
            }
        }
        
        // Create a new Message
        Message message = MessagePool;
        message.Text = text;

        if(messages.Count >= maxVisibleMessages) {
            // If the queue is full, store the Message in the queue
            messagesWaiting.Enqueue(message);
        } else {
            // else add the Message in the Message List
            AddToMessageList(message);
        }
    }

    public void AddLangMessage(string langCode) {
        AddMessage(LanguageManager.Instance.GetLanguageString(langCode));
    }

    public void AddLangMessage(string langCode, params string[] codes) {
        string text = LanguageManager.Instance.GetLanguageString(langCode);
        for(int i = 1; text.Contains("#" + i); i++) {
            text = text.Replace("#" + i, LanguageManager.Instance.GetLanguageString(codes[i-1]));
        }
        AddMessage(text);
    }

    // Adds the message to the message lists
    private void AddToMessageList(Message message) {
        messages.Add(message);

        // Sets the time for the Message, starts after the message is wholly displayed
        message.time = Time.time + minTime + (message.Text.Length * extraTimePerLetter);
        SetMessagePosition(message);
        message.PlayIn();
    }

    // Sets the Position and the parent of a message
    void SetMessagePosition(Message message) {
        message.transform.SetParent(transform, false);
        message.transform.localPosition = new Vector3(0, -54 * messages.IndexOf(message));
    }

    private void Update() {
        for (int i = 0; i < messages.Count; i++) {
            Vector3 newPos = messages[i].transform.localPosition;
            newPos.y = Mathf.Lerp(newPos.y, -54 * i, Time.deltaTime * transitionSpeed);
            messages[i].transform.localPosition = newPos;

            // if the time of the message is off, add it to a list to remove it late
            if(Time.time > messages[i].time) {
                toRemove.Add(messages[i]);
            }
        }

        // Removes the items to remove and play it's out animation
        for(int i = 0; i < toRemove.Count; i++) {
            messages.Remove(toRemove[i]);
            toRemove[i].PlayOut();
        }

        toRemove.Clear();

        // if the queue is not empty and the message list has a free space, add the next message from the queue and display it (one per frame)
        if (messagesWaiting.Count > 0 && messages.Count < maxVisibleMessages) {
            AddToMessageList(messagesWaiting.Dequeue());
        }
    }

    // Returns a MessageObject from the pool
    public Message MessagePool {
        get {
            if(messagePool.Count == 0) {
                GameObject messageObj = Instantiate(messagePrefab);
                Message message = messageObj.GetComponent<Message>();
                message.Init();
                return message;
            } else {
                return messagePool.Pop();
            }
        }
        set {
            value.transform.SetParent(null, false);
            value.transform.position = Vector3.zero;
            messagePool.Push(value);
        }
    }
}
