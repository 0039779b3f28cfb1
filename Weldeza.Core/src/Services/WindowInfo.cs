/*
 * Holds a detected window's file name and title, or the exception raised while detecting it;
 * IsValid tells the two cases apart.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Weldeza.Core.Services;

/// <summary>
/// Represents detected window information.
/// </summary>
public sealed record WindowInfo(string Filename, string Title, Exception Exception)
{
    public bool IsValid => Exception == null;

    /// <summary>
    /// Exceptions compare by type and message rather than by reference, so repeated identical
    /// failures count as equal. GetHashCode hashes the same four values to stay consistent with
    /// this.
    /// </summary>
    public bool Equals(WindowInfo other)
        => other is not null
           && other.Filename == Filename
           && other.Title == Title
           && other.Exception?.GetType() == Exception?.GetType()
           && other.Exception?.Message == Exception?.Message;

    public override int GetHashCode()
        => HashCode.Combine(Filename, Title, Exception?.GetType(), Exception?.Message);

    public override string ToString()
        => Exception != null
            ? $"ERROR: {Exception.GetType()}"
            : "File: " + Filename + " | Title: " + Title;
}
