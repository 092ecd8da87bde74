/*
 * Opens JabraClass with a callback that records each code and text, then plugs, presses and
 * unplugs stub headsets and checks the reported lines in order. A headset already plugged in when
 * the service opens is selected. Headsets plugged in later are only reported as added.
 */
using System.Collections.Generic;
using JabraHidTelephonyApi;
using JabraLibrary;
using Xunit;

public class JabraTests
{
    readonly List<string> lines = new List<string>();
    readonly JabraClass jabra = new JabraClass();

    void Open() => jabra.JabraOpen(NativeCallback.Pointer(new JabraCallback((code, text) => lines.Add($"{code} {text}"))), 0);

    [Fact]
    public void OpenWithoutHeadsetFailsSelection()
    {
        Open();
        jabra.JabraClose(0);
        // Opening with no headset plugged in fails the selection, but closing still succeeds.
        Assert.Equal(new[] { "-1 Fail Jabra Device selected.", "0 Successfully close deviceService." }, lines);
    }

    [Fact]
    public void ReportsSelectionButtonsPluggingAndClose()
    {
        Headset selected = Headset.Plug("Jabra Evolve2 65");
        Open();
        selected.Press("HookSwitch", true);
        selected.Press("Mute", null);
        Headset other = Headset.Plug("Jabra Speak 510");
        // Unplugging the selected headset reports both the device's own removal and the service's
        // removal. The other headset reports only the service's removal.
        selected.Unplug();
        other.Unplug();
        jabra.JabraClose(0);
        // A headset plugged in and unplugged while no service is open adds no lines, and it is
        // gone before the next JabraOpen, so that selection fails.
        Headset.Plug("Jabra Link 380").Unplug();
        Open();
        jabra.JabraClose(0);
        Assert.Equal(new[] {
            "0 Successfully select Jabra Evolve2 65.",
            "1 HookSwitch, True",
            "1 Mute, <null>",
            "0 add jabra device Jabra Speak 510",
            "0 Jabra Device removed",
            "0 remove jabra device Jabra Evolve2 65",
            "0 remove jabra device Jabra Speak 510",
            "0 Successfully close deviceService.",
            "-1 Fail Jabra Device selected.",
            "0 Successfully close deviceService." }, lines);
    }
}
