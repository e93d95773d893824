/*
 * Boots the Windows Unity app. Start initializes the UI manager with the configured language, and
 * Init then starts the connection manager, retitles the window and forces a 1280x720 windowed
 * resolution. It also replaces the main window's procedure, hides the window and tries to launch a
 * helper executable from StreamingAssets. The replaced procedure hides the window on minimize or
 * close instead of letting those commands run, and OnDestroy puts the old procedure back. The
 * static oldWndProcPtr is shared by the hook setup, the static callback and the teardown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityWin;

public class AppStart : MonoBehaviour
{
    public CommonConfig AppConfig;
    
    //进程
    Process process;

    private HandleRef hMainWindow;
    private static IntPtr oldWndProcPtr;
    private IntPtr newWndProcPtr;
    private WndProcDelegate newWndProc;

    /// <summary>
    /// 启动初始化
    /// </summary>
    /// <returns></returns>
    IEnumerator Start()
    {
        // Runs before Init, so the UI manager already has its language when the connection manager
        // starts.
        MBSingleton<UIManager>.Instance.Init(AppConfig.APP_LANGUAGE);
        Init();
        
        yield return null;
    }
    

    private void Update()
    {
        
    }

    private void OnDestroy()
    {
        TermWndProc();
    }

    private void Init()
    {
        if (CommonUtil.isTest)
        {
            UnityEngine.Debug.LogError("Server Env is TEST!");
        }
        //Websocket连接初始化
        ConnectManager.Instance.StartInit();
        
        // FindWindow looks up a top-level window by its English title, and the Unicode
        // SetWindowTextW then gives it the display name, which may hold non-ASCII text.
        SetWindowTextW(FindWindow(null, AppConfig.APP_NAME_EN), AppConfig.APP_NAME);
        
        //强制设置一次win尺寸为 1280 720
        Screen.SetResolution(1280, 720, false); 
        
        InitWndProc();
        
        // Hides the main window right after hooking it; command 0 is the Win32 hide command, the
        // same one WndProc uses.
        WinUser32.ShowWindow(WinUser32.GetWindow("UnityWin"), 0);


        // 启动外部exe
        string inpath = Application.streamingAssetsPath + "\\UnityWinNotify\\UnityWinNotify.exe";
        string errstr = "";
        // errstr ends non-empty when the helper exe is missing or its launch throws, and both
        // cases end in the same log line.
        if (File.Exists(inpath))
        {
            try
            {
                Lavender.Systems.StartExternalProcess.Start(inpath, Directory.GetCurrentDirectory(), false);
            }
            catch (Exception e)
            {
                CommonUtil.LogError("UnityWinNotify start error:" + e.Message);
                errstr = "权限不够无法启动";
            }
        }
        else
        {
            errstr = "请确保安装路径正确";
        }
        
        if (errstr != "")
        {
            errstr = "";
            CommonUtil.LogError("UIManager =>互动功能异常");   
        }
    }

    public void InitWndProc()
    {
        hMainWindow = new HandleRef(null, WinUser32.GetWindow("UnityWin"));
        // The delegate is kept in a field so the garbage collector does not free it while Windows
        // still holds the function pointer made from it.
        newWndProc = new WndProcDelegate(WndProc);
        newWndProcPtr = Marshal.GetFunctionPointerForDelegate(newWndProc);
        // SetWindowLongPtr returns the previous procedure, which is stored statically because the
        // static WndProc must forward to it.
        oldWndProcPtr = WinUser32.SetWindowLongPtr(hMainWindow, WinUser32.GWL_WNDPROC, newWndProcPtr);
    }

    public void TermWndProc()
    {
        WinUser32.SetWindowLongPtr(hMainWindow, WinUser32.GWL_WNDPROC, oldWndProcPtr);
        hMainWindow = new HandleRef(null, IntPtr.Zero);
        oldWndProcPtr = IntPtr.Zero;
        newWndProcPtr = IntPtr.Zero;
        newWndProc = null;
    }

    [MonoPInvokeCallback]
    private static IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
        // Returning zero for minimize and close swallows the system command, so the window is
        // hidden instead of minimized or closed; maximize and all other messages reach the
        // original procedure.
        if (msg == WinUser32.WM_SYSCOMMAND)
        {
            if (wParam == (IntPtr)WinUser32.SC_MINIMIZE)
            {
                // 最小化
                WinUser32.ShowWindow(hWnd, 0);
                return IntPtr.Zero;
            }
            else if (wParam == (IntPtr)WinUser32.SC_MAXIMIZE)
            {
                // 点击最大化
            }
            else if (wParam == (IntPtr)WinUser32.SC_CLOSE)
            {
                // 关闭
                WinUser32.ShowWindow(hWnd, 0);
                return IntPtr.Zero;
            }
        }
        return WinUser32.CallWindowProc(oldWndProcPtr, hWnd, msg, wParam, lParam);
    }

    private delegate bool EnumWindowsCallBack(IntPtr hwnd, IntPtr lParam);

    [DllImport("user32", EntryPoint = "EnumWindows")]
    private static extern int EnumWindows(EnumWindowsCallBack lpEnumFunc, IntPtr lParam);

    [DllImport("user32", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref IntPtr lpdwProcessId);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool SetWindowTextW(IntPtr hwnd, string lpString);

    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string className, string windowName);
}
