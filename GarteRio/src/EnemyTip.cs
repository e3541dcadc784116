/*
 * Tutorial tip that asks the messenger for the enemy-tutorial state when it begins. Only if the
 * answer is Show does it listen for the enemy-tutorial end message and switch its state machine to
 * a ShowWhenNear state with a 35 distance threshold. End removes that listener before the base end
 * runs. The end message itself calls End(false).
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    class EnemyTip : TutorialTip
    {
        public static Vector3 TIP_POS = new Vector3(0.09f, 0.01f, 0.5f);

        private const string STATE_SHOW = "STATE_SHOW";
        private const float DISTANCE_THRESHOLD = 35;

        private TutorialMan.TutState tutState;

        private Action<TutorialMan.TutState> onReqEnemyTutState;
        private Action onEnemyTutEnd;

        public EnemyTip(ExNode root, Vector3 scale, Vector3 translate)
            : base(root, scale, translate)
        {
            ShowWhenNear showWhenNear = new ShowWhenNear(this, DISTANCE_THRESHOLD, EXCLAMATION, TRAP_ME);
            
            AddBehaviorState(STATE_SHOW, showWhenNear);
        }

        protected override void LoadActions()
        {
            base.LoadActions();

            // Cached in fields so that the same delegate instances are passed to Send, Register
            // and UnRegister.
            onReqEnemyTutState = OnReqEnemyTutState;
            onEnemyTutEnd = OnEnemyTutEnd;
        }

        private void OnReqEnemyTutState(TutorialMan.TutState tutState)
        {
            this.tutState = tutState;
        }

        private TutorialMan.TutState GetEnemyTutState()
        {            
            // Reset to Hide before sending, because the field only changes if a receiver invokes
            // the callback before Send returns. If no receiver replies, Hide is returned.
            tutState = TutorialMan.TutState.Hide;
            ExSingleton<ExMessenger>.Instance.Send("MSG_TUT_REQ_ENEMY_STATE", onReqEnemyTutState);

            return tutState;
        }        

        private void OnEnemyTutEnd()
        {
            End(false);
        }

        public override void Begin()
        {
            base.Begin();

            if (GetEnemyTutState() == TutorialMan.TutState.Show)
            {
                ExSingleton<ExMessenger>.Instance.Register("MSG_TUT_ENEMY_END", onEnemyTutEnd);

                fsm.SetState(STATE_SHOW);
            }
        }

        public override void End(bool endImmediately)
        {
            // Runs on every End, including when Begin never registered because the state was not
            // Show.
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TUT_ENEMY_END", onEnemyTutEnd);

            base.End(endImmediately);
        }
    }
}
