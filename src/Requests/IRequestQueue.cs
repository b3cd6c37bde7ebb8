using Requests;
using UnityEngine;

namespace Requests
{
    /// <summary>
    /// Both CancelAll overloads default onlyUnstarted to false, so started requests are cancelled
    /// too unless asked otherwise.
    /// </summary>
    public interface IRequestQueue
    {
        bool IsBusy { get; }

        bool IsExperiencingNetworkIssues { get; }

        void Add(Request request);

        void Cancel(Request request);

        /// <param name="onlyUnstarted">Only cancel requests that haven't been started yet</param>
        void CancelAll(bool onlyUnstarted = false);

        /// <inheritdoc cref="CancelAll(bool)"/>
        /// <param name="type">Only cancel requests of this type</param>
        void CancelAll(Requests.RequestType type, bool onlyUnstarted = false);

        /// <summary>
        /// Follows the Try pattern: r is meaningful only when this returns true.
        /// </summary>
        bool TryFind(string id, out Request r);

        string Trace();
    }
}
