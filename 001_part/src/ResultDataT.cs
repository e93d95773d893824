using System;

/// <summary>
/// Reply envelope with its payload; code 0 means success, 403 means no membership.
/// </summary>
[Serializable]
public class ResultData<T> : ResultData
{
    public T data;
}
