using System;
using System.Collections;
using UnityEngine;

using Bundles;

namespace Transition
{
    /// <summary>
    /// Leaves the game zone for the login scene: logs back into the "Login" zone and loads the
    /// login scene. It has no bundle to download.
    /// </summary>
    public class LogoutTransition : BaseTransition
    {
        public const string LoginSceneName = "Login";

        public override string RoomKey
        {
            get
            {
                return LoginSceneName;
            }
        }

        public override BundleKey ToBundleKey()
        {
            return null;
        }

        /// <summary>
        /// Finishes once the client is logged into the Login zone, fails if the login does not go
        /// out or the connection is lost.
        /// </summary>
        public override void ChangeRoom(Action<bool> onFinish)
        {
            base.ChangeRoom(onFinish);

            var core = Singleton<GameCore>.Instance;
            if (!core.Login("Login"))
            {
                onFinish(false);
                return;
            }

            Action<GameStatus> onStatus = null;
            onStatus = (GameStatus status) =>
            {
                if (status == GameStatus.LoggedIn || status == GameStatus.Disconnected || status == GameStatus.FailedToConnect)
                {
                    core.OnGameStatusUpdate -= onStatus;
                    onFinish(status == GameStatus.LoggedIn);
                }
            };
            core.OnGameStatusUpdate += onStatus;
        }

        public override IEnumerator LoadCoroutine()
        {
            Application.LoadLevel(LoginSceneName);
            yield return null;
            Progress = 1f;
        }
    }
}
