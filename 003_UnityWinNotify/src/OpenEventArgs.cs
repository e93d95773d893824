/*
 * An event argument with no data, created only within this assembly.
 */
using System;

public class OpenEventArgs : EventArgs    {
    internal OpenEventArgs() { }
}
