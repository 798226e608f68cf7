using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;

/// <summary>
/// Helper class to build Firebase Event.
/// </summary>
public class FirebaseEventBuilder
{
    /// <summary>
    /// Event name.
    /// </summary>
    public string name;
    /// <summary>
    /// parameters...
    /// </summary>
    public List<Parameter> parameters;

    /// <summary>
    /// Create Firebase Event Builder with event name.
    /// </summary>
    /// <param name="name"></param>
    public FirebaseEventBuilder(string name)
    {
        // An empty name leaves both fields null, so the add methods will throw on this builder.
        if (string.IsNullOrEmpty(name))
            return;

        this.name = name.Replace(' ', '_');
        parameters = new List<Parameter>();
    }

    /// <summary>
    /// Add more string value
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public FirebaseEventBuilder addStringValue(string key, string value)
    {
        parameters.Add(new Parameter(key, value));
        return this;
    }

    /// <summary>
    /// Add more long value.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public FirebaseEventBuilder addLongValue(string key, long value)
    {
        parameters.Add(new Parameter(key, value));
        return this;
    }

    /// <summary>
    /// Add more double value.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public FirebaseEventBuilder addDoubleValue(string key, double value)
    {
        parameters.Add(new Parameter(key, value));
        return this;
    }
}
