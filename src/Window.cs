using System;
using System.Collections.Generic;
using UnityEngine;

public class Window : MonoBehaviour
{
    [Serializable]
    public class Tab
    {
        public Transform tabPanel; // Panel shown while the tab is active
        public Category category; // Category of the items listed in the tab (None = all)
    }

    public string windowName; // Key of the window in the MenuManager, also used for the saved position
    public List<Tab> tabs = new List<Tab>();
    public event EventHandler ChangeTab;

    private int activeTab;
    private bool open;

    public bool isOpen
    {
        get { return open; }
    }

    public Tab ActiveTab
    {
        get { return tabs[activeTab]; }
    }

    protected virtual void Start()
    {
        // Position saved by DragWindow
        if (PlayerPrefs.HasKey(windowName + "PositionX"))
        {
            transform.position = new Vector3(PlayerPrefs.GetFloat(windowName + "PositionX"), PlayerPrefs.GetFloat(windowName + "PositionY"), transform.position.z);
        }

        SetVisible(false);

        MenuManager.Instance.RegisterWindow(windowName, this);
    }

    public virtual void Open()
    {
        Open(true);
    }

    // playSound: false when the world object opening the window plays its own sound
    public void Open(bool playSound)
    {
        open = true;
        SetVisible(true);

        if (playSound && AudioManager.Instance)
        {
            AudioManager.Instance.Click();
        }

        if (MenuManager.Instance.CanChangeHotItems)
        {
            MenuManager.Instance.ExpandHotbar();
        }
    }

    public virtual void Close()
    {
        Close(true);
    }

    public void Close(bool playSound)
    {
        open = false;
        SetVisible(false);

        if (playSound && AudioManager.Instance)
        {
            AudioManager.Instance.Click();
        }

        if (!MenuManager.Instance.CanChangeHotItems)
        {
            MenuManager.Instance.ContractHotbar();
        }
    }

    // Called from the tab buttons
    public void SelectTab(int index)
    {
        activeTab = index;
        ShowActiveTab();

        if (ChangeTab != null)
        {
            ChangeTab(this, EventArgs.Empty);
        }
    }

    // Shows or hides the content of the window
    private void SetVisible(bool visible)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(visible);
        }

        if (visible)
        {
            ShowActiveTab();
        }
    }

    private void ShowActiveTab()
    {
        for (int i = 0; i < tabs.Count; i++)
        {
            tabs[i].tabPanel.gameObject.SetActive(i == activeTab);
        }
    }
}
