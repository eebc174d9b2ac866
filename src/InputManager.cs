/*
 * Keeps one persistent InputManager that sets up cInput and its default bindings. Awake runs setup
 * only when exactly one InputManager is in the scene. It sets the static instance, keeps the
 * object across scene loads, initializes cInput, sets gravity, sensitivity and dead zone, and
 * registers default keys and axes. Instance falls back to a scene search and logs an error when
 * none is found. SetInstance overwrites the static reference directly.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {

    private static InputManager instance;

    private void Awake()
    {
        Object[] objs = FindObjectsOfType(typeof(InputManager));
        // Any count other than one destroys this object and skips setup. With exactly one, objs[0]
        // is this component.
        if (objs.Length != 1)
        {
            Destroy(gameObject);
            return;
        }

        instance = objs[0] as InputManager;
        DontDestroyOnLoad(instance);
        DontDestroyOnLoad(this);

        // cInput is initialized before its settings and bindings are applied.
        cInput.Init();
        cInput.gravity = 8;
        cInput.sensitivity = 10;
        cInput.deadzone = 0.3f;
        SetDefaults();
    }

    private void SetDefaults()
    {
        // LeftControl is registered as a modifier before any binding names it.
        cInput.AddModifier(KeyCode.LeftControl);

        cInput.SetKey("FPSToggle", "F9",null,"LeftControl");
        cInput.SetKey("extraInfoToggle", "F10",null,"LeftControl");
        cInput.SetKey("UIToggle","H",null,"LeftControl");

        cInput.SetKey("LeftClick", "Mouse0");
        cInput.SetKey("RightClick", "Mouse1");
        // Uses the same mouse button as LeftClick but requires the LeftControl modifier.
        cInput.SetKey("CtrlLeftClick", "Mouse0", null, "LeftControl");
        cInput.SetKey("Interact", "E");
        cInput.SetKey("T", "T");
        cInput.SetKey("R", "R");
        cInput.SetKey("F", "F");
        cInput.SetKey("Menu", "Escape");
        cInput.SetKey("Jump", "Space");
        cInput.SetKey("Run", "Tab");

        cInput.SetKey("Left", "A");
        cInput.SetKey("Right", "D");
        cInput.SetKey("Down", "S");
        cInput.SetKey("Up", "W");
        cInput.SetKey("Backstep", "LeftShift");

        cInput.SetKey("HotbarQuick", "Q");
        cInput.SetKey("HotbarWeapon", "Z");
        cInput.SetKey("Hotbar1", "Alpha1");
        cInput.SetKey("Hotbar2", "Alpha2");
        cInput.SetKey("Hotbar3", "Alpha3");
        cInput.SetKey("Hotbar4", "Alpha4");
        cInput.SetKey("Hotbar5", "Alpha5");
        cInput.SetKey("Hotbar6", "Alpha6");
        cInput.SetKey("Hotbar7", "Alpha7");
        cInput.SetKey("Hotbar8", "Alpha8");
        cInput.SetKey("Hotbar9", "Alpha9");
        cInput.SetKey("Hotbar0", "Alpha0");

        cInput.SetKey("Inventory", "V", "I");
        cInput.SetKey("Craft", "C");

        cInput.SetKey("MenuSubmit", "Return");
        cInput.SetKey("MenuCancel", "Backspace");
        cInput.SetKey("WheelUp", "Mouse Wheel Up");
        cInput.SetKey("WheelDown", "Mouse Wheel Down");

        // Axes are built from the Left, Right, Down and Up actions, which must already be defined
        // above.
        cInput.SetAxis("Horizontal", "Left", "Right");
        cInput.SetAxis("Vertical", "Down", "Up");

        cInput.SetKey("Screenshot", "F2");
    }

    public static bool isActive
    {
        get
        {
            // True once a reference is set through Awake, Instance or SetInstance.
            return instance != null;
        }
    }

    public static InputManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(InputManager)) as InputManager;

                if (instance == null)
                {
                    Debug.LogError("The scene doesn't have a InputManager object");
                }
            }

            return instance;
        }
    }

    public static void SetInstance(InputManager gm)
    {
        instance = gm;
    }
}
