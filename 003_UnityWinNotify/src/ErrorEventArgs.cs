/*
 * Carries an error for event handlers: a message for the user and, when there is one, the
 * exception behind it. Only code in this assembly can create it, and the constructor sets both
 * properties once.
 */
using Newtonsoft.Json;
using System;

public class ErrorEventArgs : EventArgs    {
    /// <summary>
    /// Leaves Exception null.
    /// </summary>
    internal ErrorEventArgs(string message)        : this(message, null)    {
    }

    /// <summary>
    /// 内部使用的异常
    /// </summary>
    internal ErrorEventArgs(string message, Exception exception)    {
        this.Message = message;
        this.Exception = exception;
    }

    /// <summary>
    /// 错误引发的异常信息，一般是程序内部处理过程中发生的异常
    /// </summary>
    public Exception Exception {
        get; private set;
    }
    /// <summary>
    /// 返回给使用者的错误消息
    /// </summary>
    public string Message {
        get; private set;
    }
}
