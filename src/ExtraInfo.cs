/*
 * Debug panel showing Planet's load, save and zone counters, refreshed every frame, plus queue
 * sizes that other code pushes in through the three setters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExtraInfo : MonoBehaviour {
    public Text loadQueue;
    public Text saveQueue;
    public Text zoneQueue;

    public Text loadCounter;
    public Text saveCounter;
    public Text zoneCounter;

    /// <summary>
    /// Polls the singleton each frame, so Planet.Instance must exist before this component updates.
    /// </summary>
    private void Update() {
        loadCounter.text = "Load Counter: " + Planet.Instance.loadCounter;
        saveCounter.text = "Save Counter: " + Planet.Instance.saveCounter;
        zoneCounter.text = "Zone Counter: " + Planet.Instance.zoneCounter;
    }

    public void SetLoadQueue(int count) {
        loadQueue.text = "Load Queue: " + count;
    }

    public void SetSaveQueue(int count) {
        saveQueue.text = "Save Queue: " + count;
    }

    public void SetZoneQueue(int count) {
        zoneQueue.text = "Zone Queue: " + count;
    }
}
