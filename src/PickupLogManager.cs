using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PickupLogManager : MonoBehaviour {
    // Variables
    public GameObject logPrefab; // Prefab of a log entry (an Image for the icon and a Text)
    public float logTime = 3f; // Time a log stays visible after its last change
    public float spacing = 30f; // Vertical distance between logs
    private List<Log> logs = new List<Log>(); // Logs visible right now, the newest first
    private Stack<Log> logPool = new Stack<Log>(); // Pool of hidden logs

    class Log {
        public GameObject gameObject;
        public Image icon;
        public Text text;
        public int id;
        public int quantity;
        public float time;
    }

    private static PickupLogManager instance;
    public static PickupLogManager Instance {
        get {
            return instance;
        }
    }

    void Awake() {
        instance = this;
    }

    // Shows "+quantity name" for the picked up item, adds to the log of the same item if it is still visible
    public void AddLog(Item item, int quantity) {
        Log log = logs.Find(l => l.id == item.id);

        if(log == null) {
            log = LogPool;
            log.id = item.id;
            log.quantity = 0;
            log.icon.sprite = item.inventoryIcon;
        } else {
            logs.Remove(log);
        }

        logs.Insert(0, log);
        log.quantity += quantity;
        log.text.text = "+" + log.quantity + " " + LanguageManager.Instance.GetItemName(item);
        log.time = Time.time + logTime;

        SetPositions();
    }

    void Update() {
        for(int i = logs.Count - 1; i >= 0; i--) {
            if(Time.time > logs[i].time) {
                LogPool = logs[i];
                logs.RemoveAt(i);
                SetPositions();
            }
        }
    }

    void SetPositions() {
        for(int i = 0; i < logs.Count; i++) {
            logs[i].gameObject.transform.localPosition = new Vector3(0, -spacing * i);
        }
    }

    // Returns a log from the pool, or hides the given log and stores it in the pool
    Log LogPool {
        get {
            Log log;
            if(logPool.Count == 0) {
                log = new Log();
                log.gameObject = Instantiate(logPrefab);
                log.gameObject.transform.SetParent(transform, false);
                log.icon = log.gameObject.GetComponentInChildren<Image>();
                log.text = log.gameObject.GetComponentInChildren<Text>();
            } else {
                log = logPool.Pop();
            }

            log.gameObject.SetActive(true);
            return log;
        }
        set {
            value.gameObject.SetActive(false);
            logPool.Push(value);
        }
    }
}
