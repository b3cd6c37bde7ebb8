using System;
using UnityEngine;

namespace Tracking
{
    /// <summary>
    /// A GA design event.
    /// </summary>
    public class GAEvent
    {
        /// <summary>
        /// The identifying string used for GA.
        /// </summary>
        private readonly string idPath;

        /// <summary>
        /// The short form of the event for in game logging.
        /// </summary>
        public readonly string Log;

        /// <summary>
        /// The value associated with this event, optionally null.
        /// </summary>
        private readonly float? value;

        public GAEvent(string idPath, float? value, string log)
        {
            // An empty id path throws too, not only null.
            if (string.IsNullOrEmpty(idPath))
            {
                throw new ArgumentNullException("idPath");
            }
            this.idPath = idPath;
            this.value = value;
            this.Log = log;
        }

        public void Fire()
        {
        }
    }
}
