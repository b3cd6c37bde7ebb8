/*
 * Tracks the client-side roster of combatants in a battle: server state objects for NPCs, keyed by
 * combatant id, and for players, keyed by user id, plus one view controller per combatant placed
 * in a scene slot borrowed from a pool. Incoming data always updates the stored state first; a
 * controller is then found or created from that stored state, so creation fails if no state exists
 * yet. Move events also start a coroutine per combatant that plays the round's move and then any
 * end-of-turn status effect moves, while NumCombatantsTakingTurn counts the turns still in
 * progress. InitialiseSlots and SetUiPanel should run before controllers are created, otherwise
 * controllers get a null slot or no health bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Item;
using System.Linq;

namespace Battle
{
    public class CombatantManager
    {
        /// <summary>
        /// NPC states keyed by the combatant id read from the server object.
        /// </summary>
        private Dictionary<int, NonPlayableCombatantState> npcState = new Dictionary<int, NonPlayableCombatantState>();
        /// <summary>
        /// Player states are keyed by the user's id, not the combatant id; the combatant id stored
        /// inside each state is what links it to a controller.
        /// </summary>
        private Dictionary<int, PlayableCombatantState> pcState = new Dictionary<int, PlayableCombatantState>();
        /// <summary>
        /// The pcState entry whose user IsItMe; it is set only when that state is first created and
        /// cleared when it is removed.
        /// </summary>
        private PlayableCombatantState myState;
        /// <summary>
        /// One controller per combatant; every lookup by combatant id is a linear scan of this
        /// list.
        /// </summary>
        private List<CombatantViewController> controllers = new List<CombatantViewController>();
        private CombatantViewController myController = null;
        /// <summary>
        /// Free slot pools: borrowing takes from the front and returning appends to the back, so a
        /// slot is in a pool only while no controller holds it.
        /// </summary>
        private List<Transform> playerSlots = new List<Transform>();
        private List<Transform> allyNpcSlots = new List<Transform>();
        private List<Transform> enemyNpcSlots = new List<Transform>();
        private UIBattlePanel uiPanel;

        public CombatantViewController Me { get { return myController; } }
        public PlayableCombatantState MyState { get { return myState; } }
        /// <summary>
        /// Incremented just before a turn coroutine starts and decremented when it finishes, or
        /// when a controller still playing a move is removed.
        /// </summary>
        public int NumCombatantsTakingTurn { get; private set; }
        public bool IsEveryoneInitialised
        {
            get
            {
                // With no controllers the loop never runs, so this reports true.
                foreach (CombatantViewController c in controllers)
                {
                    if (!c.IsInitialised)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public float ControllerInitialisationPercentage
        {
            get
            {
                float numInitialsied = 0f;
                foreach (CombatantViewController c in controllers)
                {
                    if (c.IsInitialised)
                    {
                        numInitialsied++;
                    }
                }
                // Fraction of controllers initialised, for example 3 of 4 gives 0.75.
                return numInitialsied / controllers.Count;
            }
        }

        /// <summary>
        /// Counts stored player states, which can exist before their controllers are created.
        /// </summary>
        public int NumPlayers { get { return pcState.Count; } }
        public int NumAllyNpcs
        {
            get
            {
                // Counts NPC states flagged as allies by scanning the whole dictionary.
                return npcState.Count(kv => kv.Value.IsAlly);
            }
        }

        public void SetUiPanel(UIBattlePanel uiPanel)
        {
            this.uiPanel = uiPanel;
        }

        /// <summary>
        /// Resolves user to player state by user id, then state to controller by combatant id;
        /// false if either step misses.
        /// </summary>
        public bool TryFindController(User u, out CombatantViewController c)
        {
            c = null;
            if (u == null)
            {
                return false;
            }
            PlayableCombatantState pcs;
            if (!TryFindPcState(u, out pcs))
            {
                return false;
            }
            return TryFindController(pcs.CombatantId, out c);
        }

        public bool TryFindController(int combatantId, out CombatantViewController c)
        {
            // Returns the first controller with a matching Id, or null.
            c = controllers.Find(cc => cc.Id == combatantId);
            return c != null;
        }

        public bool TryFindController(BaseCombatantState state, out CombatantViewController c)
        {
            c = null;
            return state != null && TryFindController(state.CombatantId, out c);
        }

        /// <summary>
        /// The state update runs first; if the existing state's Update reports failure, the
        /// controller is left untouched and false is returned.
        /// </summary>
        public bool UpdateNpc(ISFSObject stateObj, BaseCombatantState.UpdateType updateType, SFSRoom battleRoom, out CombatantViewController c)
        {
            c = null;
            NonPlayableCombatantState s;
            if (!TryUpdateNpcState(stateObj, updateType, out s))
            {
                return false;
            }
            c = UpdateNpcController(s, battleRoom);
            return c != null;
        }

        /// <summary>
        /// Same two-step flow as UpdateNpc, but the player state is found through the user's id.
        /// </summary>
        public bool UpdatePc(User u, ISFSObject stateObj, BaseCombatantState.UpdateType updateType, SFSRoom battleRoom, out CombatantViewController c)
        {
            c = null;
            PlayableCombatantState s;
            if (!TryUpdatePcState(u, stateObj, updateType, out s))
            {
                return false;
            }
            c = UpdatePcController(s, u, battleRoom);
            return c != null;
        }

        /// <summary>
        /// This function is called in response to receiving a move event.
        /// Note the important difference between updating the state, which will happen always when
        /// the event is received, and updating the controller which will only happen if it's time to play
        /// out the move.
        /// </summary>
        /// <param name="mb">Mb.</param>
        /// <param name="roundId">Round identifier.</param>
        /// <param name="stateObj">State object.</param>
        /// <param name="maxTimeToWaitForDownload">Max time to wait for download.</param>
        /// <param name="battleRoom">Battle room.</param>
        public void PlayOutNpcTurn(MonoBehaviour mb, int roundId, ISFSObject stateObj, float maxTimeToWaitForDownload, SFSRoom battleRoom)
        {
            // The state is refreshed before the duplicate-round check, so a repeated event still
            // updates the data even though the move is not replayed.
            NonPlayableCombatantState s;
            if (!TryUpdateNpcState(stateObj, BaseCombatantState.UpdateType.All, out s))
            {
                return;
            }
            CombatantViewController c;
            // A move can arrive before any update created a controller, so one is created here
            // from the state just stored.
            if (!TryFindController(s.CombatantId, out c) && !TryCreateNpcController(s.CombatantId, battleRoom, out c))
            {
                return;
            }
            if (c.HasPlayedOutMove(roundId))
            {
                // We've already marked this controller as wanting to play out this move. We have these
                // duplicate messages due to SFS events being sent and metadata operations (updating npc or pc states),
                // so just ignore.
                return;
            }
            // Raised before the coroutine starts; the coroutine lowers it again after all of its
            // moves have completed.
            NumCombatantsTakingTurn++;
            mb.StartCoroutine(PlayOutTurnCoroutine(c, roundId, s, maxTimeToWaitForDownload));
        }

        public void PlayOutPcTurn(MonoBehaviour mb, User u, int roundId, ISFSObject stateObj, float maxTimeToWaitForDownload, SFSRoom battleRoom)
        {
            PlayableCombatantState s;
            if (!TryUpdatePcState(u, stateObj, BaseCombatantState.UpdateType.All, out s))
            {
                return;
            }
            CombatantViewController c;
            if (!TryFindController(s.CombatantId, out c) && !TryCreatePcController(u, battleRoom, out c))
            {
                return;
            }

            if (c.HasPlayedOutMove(roundId))
            {
                return;
            }

            // The held weapon is set from the state before the move plays, so the animation uses
            // the weapon named in this round's state.
            c.UpdatePcHeldWeaponByKey(s.CurrentWeaponKey);

            // Only for the local player: when the current weapon key names a Useable item, one
            // unit is taken from the inventory. This sits after the duplicate-round check, so a
            // repeated event for the same round does not subtract again.
            if (c == Me && !String.IsNullOrEmpty(s.CurrentWeaponKey))
            {
                ItemDefn defn = ItemManager.Instance.GetItemDefinition(s.CurrentWeaponKey);
                if (defn.category == ItemCategory.Useable)
                {
                    ItemManager.Instance.AddItem(s.CurrentWeaponKey, -1);
                }
            }
            NumCombatantsTakingTurn++;
            mb.StartCoroutine(PlayOutTurnCoroutine(c, roundId, s, maxTimeToWaitForDownload));
        }

        public void ForEachNpcState(Action<NonPlayableCombatantState> a)
        {
            if (a == null)
            {
                return;
            }
            ExecuteOnAllFoundNpcStates(a);
        }

        /// <summary>
        /// Both flags must match exactly; for example players=true, allies=false visits only player
        /// controllers whose IsAlly is false.
        /// </summary>
        public void ForEachController(Action<CombatantViewController> a, bool players, bool allies)
        {
            if (a == null)
            {
                return;
            }
            foreach (CombatantViewController c in controllers)
            {
                if (c == null || c.IsPlayer != players || c.IsAlly != allies)
                {
                    continue;
                }
                a(c);
            }
        }

        /// <summary>
        /// Treats the array as the complete list of NPCs: every stored NPC whose id is absent is
        /// removed along with its controller. A null or empty array returns early and removes
        /// nothing.
        /// </summary>
        public void RemoveAllNotFoundNpcs(ISFSArray npcs)
        {
            if (npcs == null || npcs.Count <= 0)
            {
                return;
            }
            // Ids are collected without duplicates, and entries whose combatant id cannot be read
            // are skipped.
            List<int> npcIds = new List<int>();
            for (int i = 0; i < npcs.Count; ++i)
            {
                int combatantId;
                if (NonPlayableCombatantState.TryGetCombatantId(npcs.GetSFSObject(i), out combatantId) &&
                    !npcIds.Contains(combatantId))
                {
                    npcIds.Add(combatantId);
                }
            }
            // Iterates a snapshot, because RemoveNpcState removes entries from npcState and
            // changing a dictionary while enumerating it throws.
            foreach (KeyValuePair<int, NonPlayableCombatantState> kv in npcState.ToList())
            {
                int combatantId = kv.Key;
                if (npcIds.Exists(id => id == combatantId))
                {
                    continue;
                }
                RemoveNpcState(combatantId);
                RemoveController(combatantId);
            }
        }

        public void RemovePc(User user)
        {
            if (user == null)
            {
                return;
            }
            int combatantId;
            // If no combatant id can be read from the user, nothing is removed, including the
            // state.
            if (!PlayableCombatantState.TryGetCombatantId(user, out combatantId))
            {
                return;
            }
            // The state is removed by user id and the controller by combatant id, matching how
            // each is keyed.
            RemovePcState(user.Id);
            RemoveController(combatantId);
        }

        /// <summary>
        /// Keeps only players in the given list, matched by user id; a null or empty list returns
        /// early and removes nothing.
        /// </summary>
        public void RemoveAllNotFoundPcs(List<User> users)
        {
            if (users == null || users.Count <= 0)
            {
                return;
            }
            // Entries to drop are gathered first and removed afterwards, since pcState cannot be
            // modified during its own enumeration.
            List<KeyValuePair<int, PlayableCombatantState>> kvs = new List<KeyValuePair<int, PlayableCombatantState>>();
            foreach (KeyValuePair<int, PlayableCombatantState> kv in pcState)
            {
                if (users.Find(u => u.Id == kv.Key) == null)
                {
                    kvs.Add(kv);
                }
            }
            foreach (KeyValuePair<int, PlayableCombatantState> kv in kvs)
            {
                RemovePcState(kv.Key);
                RemoveController(kv.Value.CombatantId);
            }
        }

        public bool TryFindNpcKey(int combatantId, out string key)
        {
            key = null;
            NonPlayableCombatantState s;
            if (!TryFindNpcState(combatantId, out s))
            {
                return false;
            }
            key = s.NpcKey;
            return true;
        }

        private bool TryFindNpcState(int combatantId, out NonPlayableCombatantState s)
        {
            // TryGetValue sets s to null on a miss, which makes the result false.
            npcState.TryGetValue(combatantId, out s);
            return s != null;
        }

        /// <summary>
        /// Existing states are updated in place and Update's result is returned; a new state is
        /// built from the whole object and always counts as success, whatever updateType was
        /// requested.
        /// </summary>
        private bool TryUpdateNpcState(ISFSObject stateObj, BaseCombatantState.UpdateType updateType, out NonPlayableCombatantState s)
        {
            s = null;
            int key;
            if (stateObj == null || !NonPlayableCombatantState.TryGetCombatantId(stateObj, out key))
            {
                return false;
            }
            bool success;
            if (npcState.ContainsKey(key))
            {
                s = npcState[key];
                success = s.Update(stateObj, updateType);
            }
            else
            {
                s = new NonPlayableCombatantState(stateObj);
                success = true;
                // Stored under the combatant id read from the object, the same key
                // TryCreateNpcController later looks up.
                npcState[key] = s;
            }
            return success;
        }

        /// <summary>
        /// Returns the removed state, or null when the id was not present.
        /// </summary>
        private NonPlayableCombatantState RemoveNpcState(int combatantId)
        {
            NonPlayableCombatantState s;
            if (npcState.TryGetValue(combatantId, out s))
            {
                npcState.Remove(combatantId);
            }
            return s;
        }

        private void ExecuteOnAllFoundNpcStates(Action<NonPlayableCombatantState> onFoundState)
        {
            if (onFoundState == null)
            {
                return;
            }
            foreach (NonPlayableCombatantState s in npcState.Values)
            {
                if (s == null)
                {
                    continue;
                }
                onFoundState(s);
            }
        }

        private bool TryFindPcState(User u, out PlayableCombatantState s)
        {
            s = null;
            if (u == null)
            {
                return false;
            }
            pcState.TryGetValue(u.Id, out s);
            return s != null;
        }

        private bool TryUpdatePcState(User u, ISFSObject stateObj, BaseCombatantState.UpdateType updateType, out PlayableCombatantState s)
        {
            s = null;
            if (stateObj == null || u == null)
            {
                return false;
            }
            // Keyed by user id, so one user maps to at most one player state.
            int key = u.Id;
            bool success;
            if (pcState.ContainsKey(key))
            {
                s = pcState[key];
                success = s.Update(stateObj, updateType);
            }
            else
            {
                s = new PlayableCombatantState(u, stateObj);
                success = true;
                pcState[key] = s;
                // myState is assigned only here, on first creation, not on later updates.
                if (u.IsItMe)
                {
                    myState = s;
                }
            }
            return success;
        }

        private PlayableCombatantState RemovePcState(int userId)
        {
            PlayableCombatantState s;
            if (pcState.TryGetValue(userId, out s))
            {
                // A null value stored under this id is returned without being removed.
                if (s != null)
                {
                    pcState.Remove(userId);
                    if (myState == s)
                    {
                        myState = null;
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Order of cleanup: the slot goes back to its pool, the turn counter is lowered if a move
        /// is playing, the controller leaves the battle, it is dropped from the list, and
        /// myController is cleared if it was the local player.
        /// </summary>
        private void RemoveController(int combatantId)
        {
            CombatantViewController c;
            if (!TryFindController(combatantId, out c))
            {
                return;
            }
            ReturnSlot(c);
            // Lowers the counter so a combatant removed mid-move no longer counts as taking a
            // turn.
            if (c.IsPlayingOutMove)
            {
                NumCombatantsTakingTurn--;
            }
            c.LeaveBattle();
            controllers.Remove(c);
            if (myController == c)
            {
                myController = null;
            }
        }

        private CombatantViewController UpdateNpcController(NonPlayableCombatantState state, SFSRoom battleRoom)
        {
            if (state == null)
            {
                return null;
            }
            int combatantId = state.CombatantId;
            CombatantViewController c;
            if (!TryFindController(combatantId, out c) && !TryCreateNpcController(combatantId, battleRoom, out c))
            {
                return null;
            }
            // Applies the stored state to the controller, whether it was just created or already
            // existed.
            c.UpdateNpc(state);
            return c;
        }
         
        /// <summary>
        /// Requires the NPC state to be stored already, since the slot side and the controller are
        /// built from it.
        /// </summary>
        private bool TryCreateNpcController(int combatantId, SFSRoom battleRoom, out CombatantViewController c)
        {
            c = null;
            NonPlayableCombatantState s;
            if (!TryFindNpcState(combatantId, out s))
            {
                return false;
            }
            // Ally NPCs take an ally slot and enemies an enemy slot; when the ally pool is empty
            // an ally falls through to the enemy pool, and the slot is null when every relevant
            // pool is empty.
            Transform slot = BorrowSlot(false, s.IsAlly);
            c = CombatantViewController.CreateNonPlayableCombatant(s, slot);
            if (c == null)
            {
                Debug.LogError("[BATTLE.COMBATANTS] Failed to create NPC controller with combatant id " + s.CombatantId + "... curious");
                return false;
            }

            if (uiPanel != null)
            {
                c.HealthBar = uiPanel.CreateHealthBar(c);
                // The health bar is created and initialised only when a UI panel has been set;
                // otherwise the controller has none.
                c.HealthBar.Initialise(c, c.IsAlly);
            }
            c.room = battleRoom;
            controllers.Add(c);
            Debug.Log("[BATTLE.COMBATANTS] Created NPC controller with combatant id " + c.Id + " (isAlly=" + c.IsAlly + ")");
            return true;
        }

        private CombatantViewController UpdatePcController(PlayableCombatantState state, User user, SFSRoom battleRoom)
        {
            if (state == null)
            {
                return null;
            }
            CombatantViewController c;
            if (!TryFindController(state.CombatantId, out c) && !TryCreatePcController(user, battleRoom, out c))
            {
                return null;
            }
            c.UpdatePc(state);
            return c;
        }

        private bool TryCreatePcController(User user, SFSRoom battleRoom, out CombatantViewController c)
        {
            c = null;
            PlayableCombatantState s;
            if (!TryFindPcState(user, out s))
            {
                return false;
            }
            // Player slots are tried first, then ally NPC slots, then enemy slots, so extra
            // players still get a position while any slot is free.
            Transform slot = BorrowSlot(true, true);
            c = CombatantViewController.CreatePlayableCombatant(s, slot);
            if (c == null)
            {
                Debug.LogError("[BATTLE.COMBATANTS] Failed to create PC controller with combatant id " + s.CombatantId + "... curious");
                return false;
            }

            if (uiPanel != null)
            {
                c.HealthBar = uiPanel.CreateHealthBar(c);
            }
            c.room = battleRoom;
            controllers.Add(c);
            
            // Marks the local player's controller, exposed through Me and used to decide inventory
            // deductions.
            if (user.IsItMe)
            {
                myController = c;
            }
            
            if (uiPanel != null)
            {
                Debug.Log("[BATTLE.COMBATANTS] Created Health Bar with combtant id " + c.Id);
                // The health bar is initialised only after the controller is in the list and
                // myController is set.
                c.HealthBar.Initialise(c, true);
            }
            Debug.Log("[BATTLE.COMBATANTS] Created PC controller with combtant id " + c.Id);

            return true;
        }

        /// <summary>
        /// Plays one combatant's turn in two phases: the round's main move, then the end-of-turn
        /// moves of status effects. numMovesWaitingFor counts started moves that have not yet
        /// called back, and each phase waits until it returns to zero.
        /// </summary>
        private IEnumerator PlayOutTurnCoroutine(CombatantViewController c, int roundId, BaseCombatantState state, float maxTimeToWaitForDownload)
        {
            int numMovesWaitingFor = 0;

            // The counter rises only when a move actually started. If the callback fires before
            // PlayOutMove returns, the counter goes to -1 and then back to 0, so the wait still
            // ends.
            if (PlayOutMove(
                state.GetMove(roundId),
                c,
                () =>
                {
                    numMovesWaitingFor--;
                },
                maxTimeToWaitForDownload))
            {
                numMovesWaitingFor++;
            }

            // Yielding null resumes on the next frame, so this polls once per frame until every
            // started move has called back.
            while (numMovesWaitingFor > 0)
            {
                yield return null;
            }

            // Expired effects are removed from the view before the end-of-turn moves, yet
            // includeExpired is true below, so effects that expired this round still play their
            // final move.
            c.RemoveExpiredStatusEffects(state);

            ExecuteForEachStatusEffect(
                state,
                (se) =>
                {
                    // A missing record is only logged; PlayOutMove then returns false and nothing
                    // is added to the wait count.
                    MoveRecord record = se.GetMove(BaseStatusEffect.MoveType.EndOfTurn, roundId);
                    if (record == null)
                    {
                        Debug.Log("No move for status affect is found");
                    }
                    // All end-of-turn moves are started in the same frame and run together; the
                    // shared counter waits for every one of them.
                    if (PlayOutMove(record, c, () => 
                        { 
                            numMovesWaitingFor--;
                        },
                        maxTimeToWaitForDownload))
                    {
                        numMovesWaitingFor++;
                    }
                },
                true);

            while (numMovesWaitingFor > 0)
            {
                yield return null;
            }
            // Ends the turn only after both phases have finished, matching the increment made
            // before the coroutine started.
            NumCombatantsTakingTurn--;
        }

        /// <summary>
        /// Returns false, so nothing is waited for, when the move or the acting controller is null
        /// or the target's controller cannot be found; otherwise returns whatever the controller's
        /// PlayOutMove reports.
        /// </summary>
        private bool PlayOutMove(MoveRecord move, CombatantViewController self, Action onComplete, float maxTimeToWaitForDownload)
        {
            if (move == null || self == null)
            {
                Debug.Log("PlayOutMove has null parameter. Move null status;" + (move == null) + "Self null status;" + (self == null));
                return false;
            }
            CombatantViewController other;
            if (!TryFindController(move.Id.TargetCombatantId, out other))
            {
                return false;
            }
            MoveCombatants combatants = CreateMoveCombatants(self, other, self.IsAlly, other.IsAlly);
            // Players get a zero buffer; each NPC gets a random value between 0 and 0.4.
            float buffer = self.IsPlayer ? 0f : UnityEngine.Random.Range(0f, 0.4f);

            return self.PlayOutMove(move, combatants, buffer, onComplete, maxTimeToWaitForDownload);
        }

        private void OnCompletePlayingOutTurn(CombatantViewController c)
        {
            NumCombatantsTakingTurn--;
            Debug.Log("[BATTLE] Combatant with ID " + (c ? "" + c.Id : "NULL") + " just finished playing out their move");
        }

        /// <summary>
        /// Splits every controller into allies and opponents by IsAlly, then gives self and other
        /// their own side's list. For example an enemy NPC targeting a player gets self with the
        /// opponents list and other with the allies list; when both are on the same side, both
        /// receive the same list.
        /// </summary>
        private MoveCombatants CreateMoveCombatants(CombatantViewController self, CombatantViewController other, bool isSelfAlly, bool isOtherAlly)
        {
            List<CombatantViewController> allies = new List<CombatantViewController>();
            List<CombatantViewController> opponents = new List<CombatantViewController>();
            foreach (CombatantViewController c in controllers)
            {
                if (c == null)
                {
                    continue;
                } else if (c.IsAlly)
                {
                    allies.Add(c);
                } else
                {
                    opponents.Add(c);
                }
            }
            return new MoveCombatants(
                self,
                (isSelfAlly ? allies : opponents),
                other,
                (isOtherAlly ? allies : opponents));
        }

        /// <summary>
        /// Runs the action on active effects and then, if includeExpired is set, on expired ones;
        /// null entries are skipped in both lists.
        /// </summary>
        private static void ExecuteForEachStatusEffect(BaseCombatantState state, Action<BaseStatusEffect> sef, bool includeExpired)
        {
            if (state == null)
            {
                return;
            }
            foreach (BaseStatusEffect s in state.ActiveStatusEffects)
            {
                Debug.Log("Executing status effects..........");
                if (s == null)
                {
                    continue;
                }
                sef(s);
            }
            if (includeExpired)
            {
                foreach (BaseStatusEffect s in state.ExpiredStatusEffects)
                {
                    Debug.Log("Executing expired status effects..........");
                    if (s == null)
                    {
                        continue;
                    }
                    sef(s);
                }
            }
        }

        /// <summary>
        /// Appends to the existing pools without clearing them, so calling this twice adds the same
        /// transforms again; destroyed or null transforms are skipped by Unity's implicit bool
        /// check.
        /// </summary>
        public void InitialiseSlots(IEnumerable<Transform> playerSlots, IEnumerable<Transform> allyNpcSlots, IEnumerable<Transform> enemyNpcSlots)
        {
            if (playerSlots != null)
            {
                foreach (Transform t in playerSlots)
                {
                    if (!t)
                    {
                        continue;
                    }
                    this.playerSlots.Add(t);
                }
            }
            if (allyNpcSlots != null)
            {
                foreach (Transform t in allyNpcSlots)
                {
                    if (!t)
                    {
                        continue;
                    }
                    this.allyNpcSlots.Add(t);
                }
            }
            if (enemyNpcSlots != null)
            {
                foreach (Transform t in enemyNpcSlots)
                {
                    if (!t)
                    {
                        continue;
                    }
                    this.enemyNpcSlots.Add(t);
                }
            }
        }

        private Transform BorrowSlot(bool forPlayer, bool forAlly)
        {
            Transform t = null;
            if (forPlayer && playerSlots.Count > 0)
            {
                t = playerSlots[0];
                // Remove drops the first occurrence, which is the element just read from index 0.
                playerSlots.Remove(t);
            } else if (forAlly && allyNpcSlots.Count > 0)
            {
                t = allyNpcSlots[0];
                allyNpcSlots.Remove(t);
            } else if (enemyNpcSlots.Count > 0)
            {
                t = enemyNpcSlots[0];
                enemyNpcSlots.Remove(t);
            }
            return t;
        }

        private void ReturnSlot(CombatantViewController controller)
        {
            // A destroyed controller or one with no parent returns nothing, so a controller
            // created with a null slot gives no slot back.
            if (!controller || !controller.Parent)
            {
                return;
            }
            Transform slot = controller.Parent;
            // Players return their slot to the player pool even when it was borrowed from an NPC
            // pool; for example, with all player slots taken, an extra player gets an ally slot,
            // and on removal that slot joins playerSlots.
            if (controller.IsPlayer)
            {
                playerSlots.Add(slot);
            } else if (controller.IsAlly)
            {
                allyNpcSlots.Add(slot);
            } else
            {
                enemyNpcSlots.Add(slot);
            }
        }
    }
}
