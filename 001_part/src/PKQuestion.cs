using System;

/// <summary>
/// A question of the Q&A PK.
/// </summary>
[Serializable]
public class PKQuestion
{
}
