using System;
using System.Net;

/// <summary>
/// Tracks one HTTP request. The id is a new GUID per instance, so two states wrapping the same
/// request still differ.
/// </summary>
internal sealed class RequestState
{
    private string id;
    private HttpWebRequest request;
    private bool isCancelled;
    private bool isCompleted;
    private string contentType;

    internal RequestState(HttpWebRequest request)
    {
        SetRequest(request);
        this.id = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Lets a state start out cancelled; isCompleted always starts false.
    /// </summary>
    internal RequestState(HttpWebRequest request, bool isCancelled)
    {
        SetRequest(request);
        SetIsCancelled(isCancelled);
        this.id = Guid.NewGuid().ToString();
    }

    public HttpWebRequest GetRequest()
    {
        return request;
    }

    public void SetRequest(HttpWebRequest value)
    {
        request = value;
    }

    public bool GetIsCancelled()
    {
        return isCancelled;
    }

    public void SetIsCancelled(bool value)
    {
        isCancelled = value;
    }

    public bool GetIsCompleted()
    {
        return isCompleted;
    }

    public void SetIsCompleted(bool value)
    {
        isCompleted = value;
    }

    public string GetContentType()
    {
        return contentType;
    }

    public void SetContentType(string value)
    {
        contentType = value;
    }

    public string GetId()
    {
        return id;
    }
}
