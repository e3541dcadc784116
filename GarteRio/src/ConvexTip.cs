/*
 * Drives a tutorial tip through three texture states that all share one ShowWhenNear behavior.
 * SetState swaps that behavior's near and far textures before switching the state machine. In
 * chapter 0, Begin subscribes to the convex-point-disable message: the first such message that
 * arrives while no state is active moves the tip to the need-energy state, and the handler then
 * unsubscribes itself. End also unsubscribes before the base teardown runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Helper;
using ExEngine.Graphics;
using ExEngine.SceneGraph;


namespace GarteRio
{
    /// <summary>
    /// The description of the tips.
    /// </summary>
    public class ConvexTip : TutorialTip
    {
        /// <summary>
        /// Values double as indices into the states array; Length is the count used to size it and,
        /// when passed to SetState, resets the state machine instead of selecting an entry.
        /// </summary>
        public enum States
        {
            FillUpOthers,
            NeedEnergy,
            ConnectUs,
            Length
        }
        
        // ConvexTip state name and content attachment --------
        private struct StateData
        {
            public string StateName;
            public string NearTexture;
            public string FarTexture;

            public StateData(string stateName, string nearTexture, string farTexture)
            {
                StateName = stateName;
                NearTexture = nearTexture;
                FarTexture = farTexture;
            }
        }

        /// <summary>
        /// One entry per States value, in enum order: index 0 is FillUpOthers, 1 NeedEnergy, 2
        /// ConnectUs.
        /// </summary>
        private StateData[] states;


        //Constants-------------------
        private const float DISTANCE_THRESHOLD = 35f;


        //Macro Methods-------------------
        public bool IsTutorial { get { return currentTutChapter == 0; } }


        //Variables-------------------
        private ShowWhenNear showBehavior;


        //Messaging methods-------------
        private Action onConvexPointDisable;
        


        #region Constructor
        public ConvexTip(ExNode root, Vector3 scale, Vector3 translate)
            : base(root, scale, translate)
        {
            states = new StateData[(int)ConvexTip.States.Length];
            states[0] = new StateData("STATE_FILL_UP_OTHERS", FILL_UP_OTHERS, EXCLAMATION);
            states[1] = new StateData("STATE_NEED_ENERGY", NEED_ENERGY, EXCLAMATION);
            states[2] = new StateData("STATE_CONNECT_US", A_TO_CONNECT_ME, CONNECT_US);
            
            // The one behavior starts with state 0's textures and a threshold of 35; SetState
            // later retargets its textures instead of switching behavior objects.
            showBehavior = new ShowWhenNear(this, DISTANCE_THRESHOLD, states[0].FarTexture, states[0].NearTexture);

            for (int i = 0; i < states.Length; ++i)
            {
                // The first call creates the base class's fsm, so fsm is non-null once
                // construction finishes.
                AddBehaviorState(states[i].StateName, showBehavior);
            }
        }
        #endregion


        protected override void LoadActions()
        {
            base.LoadActions();

            // Runs from the TutorialTip constructor, before this constructor's body; caching the
            // delegate gives Register and UnRegister the same instance.
            onConvexPointDisable = OnConvexPointDisable;
        }
        

        /// <summary>Change the tutorial tip according to the given
        /// keycode value from ConvexTutorial</summary>
        public void SetState(States stateEnum)
        {
            if (fsm != null)
            {
                // Length is not a real state; it clears the state machine.
                if (stateEnum == States.Length)
                {
                    fsm.ResetState();
                    return;
                }

                var stateData = states[(int)stateEnum];
                // Textures change only when the state actually changes: SetState(ConnectUs) from
                // FillUpOthers sets far to CONNECT_US and near to A_TO_CONNECT_ME, then enters
                // STATE_CONNECT_US, while a repeated call does nothing.
                if (fsm.GetState() != stateData.StateName)
                {
                    showBehavior.FarTexture = stateData.FarTexture;
                    showBehavior.NearTexture = stateData.NearTexture;
                    fsm.SetState(stateData.StateName);
                }
            }
        }


        private void OnConvexPointDisable()
        {
            // If a convex point is disabled, tutorial msg should be reset-
            if (string.IsNullOrEmpty(fsm.GetState()))
            {
                // Acts only while the state machine reports no state, so a disable message that
                // arrives after another state is set is ignored.
                SetState(States.NeedEnergy);

                // Once the tips state is set, this messages
                // should not be handled anymore---
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_CONVEXPOINT_DISABLE",
                    onConvexPointDisable);
            }
        }



        /// <summary>Begin the tutorial.</summary>
        public override void Begin()
        {
            // base.Begin fills currentTutChapter, which IsTutorial reads next, so this call must
            // come first.
            base.Begin();

            if (IsTutorial)
            {
                // register the messages-----------------
                ExSingleton<ExMessenger>.Instance.Register("MSG_CONVEXPOINT_DISABLE",
                    onConvexPointDisable);
            }
        }


        /// <summary>End the tutorial.</summary>
        public override void End(bool endImmediately)
        {
            // Mirrors Begin's registration and relies on currentTutChapter not having changed
            // since Begin.
            if (IsTutorial)
            {
                ExSingleton<ExMessenger>.Instance.UnRegister("MSG_CONVEXPOINT_DISABLE",
                    onConvexPointDisable);
            }

            base.End(endImmediately);
        }
    }
}
