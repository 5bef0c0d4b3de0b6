// Stand-in for the pad-input library: pads, their controls and the active device (small working replacement).
using System.Collections.Generic;

namespace InControl;

/// <summary>The controls a pad has; the names mods read.</summary>
public enum InputControlType
{
    None, Back, Start, Action1, Action2, Action3, Action4,
    DPadUp, DPadDown, DPadLeft, DPadRight,
    LeftStickX, LeftStickY, RightStickX, RightStickY,
    LeftBumper, RightBumper, LeftTrigger, RightTrigger
}

/// <summary>One button or axis: a button reads 1 while held, an axis from -1 to 1.</summary>
public sealed class InputControl
{
    public readonly InputControlType Type;
    float now, last;

    public InputControl(InputControlType type) { Type = type; }

    public bool IsPressed => now != 0f;
    /// <summary>Pressed this frame and not the frame before.</summary>
    public bool WasPressed => now != 0f && last == 0f;
    public float Value => now;

    internal void Set(float value) { last = now; now = value; }
}

/// <summary>A pad. The host feeds it once a frame with the buttons held in that frame.</summary>
public class InputDevice
{
    /// <summary>"No pad": every control reads up and zero, and feeding it does nothing.</summary>
    public static readonly InputDevice Null = new("None");

    public string Name;
    readonly Dictionary<InputControlType, InputControl> controls = new();

    public InputDevice(string name) { Name = name; }

    public InputControl GetControl(InputControlType type)
    {
        if (!controls.TryGetValue(type, out var c)) controls[type] = c = new InputControl(type);
        return c;
    }

    public InputControl DPadUp => GetControl(InputControlType.DPadUp);
    public InputControl DPadDown => GetControl(InputControlType.DPadDown);
    public InputControl DPadLeft => GetControl(InputControlType.DPadLeft);
    public InputControl DPadRight => GetControl(InputControlType.DPadRight);
    public InputControl LeftStickX => GetControl(InputControlType.LeftStickX);
    public InputControl LeftStickY => GetControl(InputControlType.LeftStickY);
    public InputControl Action1 => GetControl(InputControlType.Action1);
    public InputControl Action2 => GetControl(InputControlType.Action2);
    public InputControl RightBumper => GetControl(InputControlType.RightBumper);

    /// <summary>
    /// One frame of input: the given controls read their values (a button 1, a stick -1 to 1),
    /// all others are up. A pad with any control held becomes InputManager.ActiveDevice.
    /// </summary>
    public void Feed(IReadOnlyDictionary<InputControlType, float> held)
    {
        if (this == Null) return;
        held ??= new Dictionary<InputControlType, float>();
        foreach (var t in held.Keys) GetControl(t);
        foreach (var c in controls.Values) c.Set(held.TryGetValue(c.Type, out var v) ? v : 0f);
        if (held.Count > 0) InputManager.ActiveDevice = this;
    }

    public override string ToString() => Name;
}

/// <summary>The attached pads and the one last used.</summary>
public static class InputManager
{
    static InputDevice active = InputDevice.Null;
    public static readonly List<InputDevice> Devices = new();

    public static InputDevice ActiveDevice
    {
        get => active ?? InputDevice.Null;
        set => active = value ?? InputDevice.Null;
    }

    public static InputDevice Attach(InputDevice device)
    {
        if (!Devices.Contains(device)) Devices.Add(device);
        return device;
    }

    /// <summary>Forgets every pad (tests call it between runs).</summary>
    public static void Reset() { Devices.Clear(); active = InputDevice.Null; }
}
