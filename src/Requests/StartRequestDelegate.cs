using UnityEngine;

namespace Requests
{
    /// <summary>
    /// Starts the web request behind a request
    /// </summary>
    public delegate WWW StartRequestDelegate();
}
