/*
 * Declares Win32 user32 imports for enumerating windows, getting a window's owning process id,
 * finding a window by class or title, and setting a window title from a Unicode string; Start and
 * Update have empty bodies.
 */
using System.Runtime.InteropServices;
using System;
using UnityEngine;
using Application = UnityEngine.Application;

/// <summary>
/// Declares user32 imports.
/// </summary>
public class SetWindowText : MonoBehaviour
{

    static string SettingsPath = "Assets/FishCore/Utils/CommonConfig.asset";

    /// <summary>
    /// 找窗口参数
    /// </summary>
    [DllImport("user32", CharSet = CharSet.Ansi)]
    static extern int EnumWindows(EnumWindowsCallBack lpEnumFunc, IntPtr lParam);

    /// <summary>
    /// 获取线程id
    /// </summary>
    [DllImport("user32", CharSet = CharSet.Ansi)]
    static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref IntPtr lpdwProcessId);

    /// <summary>
    /// 设置窗口名子
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool SetWindowTextW(IntPtr hwnd, String lpString);

    /// <summary>
    /// 寻找窗口
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(String className, String windowName);
    private IntPtr myWindowHandle;

    /// <summary>
    /// Signature passed to EnumWindows, which calls it once per top-level window; returning false
    /// stops the enumeration.
    /// </summary>
    private delegate bool EnumWindowsCallBack(IntPtr hwnd, IntPtr lParam);

    public void Start()
    {
    }

    void Update()
    {
    }
}
