/*
 * Shows a tutorial tip that switches between a far texture and a near texture as the ship's
 * distance to the tip crosses a threshold. Each Update runs only while the switch sequence is
 * stopped. It asks for the ship position through the messenger, compares it with the tip root's
 * world position, and on a change of side flips shipState, chooses the texture to reopen with and
 * plays the switch sequence. That sequence closes the tip, reopens it with the chosen texture and
 * then waits, and this delays the next distance check.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;

namespace GarteRio
{
    /// <summary>
    /// A class which manages an Image appearing when a ship is close to the object,
    /// declared in this instance.
    /// </summary>
    public class ShowWhenNear : ShowNormal
    {
        #region Variables
        private enum ShipState { ShipNearby, ShipFarAway };

        /// <summary>
        /// This holds the side the tip currently shows. A transition happens only when the measured
        /// side differs from it.
        /// </summary>
        private ShipState shipState;
        /// <summary>
        /// This holds the last position delivered to OnShipPos through MSG_REQ_SHIP_POS.
        /// </summary>
        private Vector3 shipPos;
        private Action<Vector3> onShipPos;
        /// <summary>
        /// The children are, in order: close setup, close animation, open setup with a texture
        /// argument (index 2), open animation and a conditional wait. Index 2 is cast by position
        /// in three places, so reordering the children breaks those casts.
        /// </summary>
        private ExSequence changeStateInv;

        private string farTexture;
        public string FarTexture
        {
            get
            {
                return farTexture;
            }
            set
            {
                // The setter retargets both the entry sequence and the switch sequence's reopen
                // step, so the next open in the far state uses the new texture.
                farTexture = value;
                ((ExFuncInterval<string>)enterInv.Children[0]).Arg = farTexture;
                ((ExFuncInterval<string>)changeStateInv.Children[2]).Arg = farTexture;
            }
        }

        private string nearTexture;
        public string NearTexture
        {
            get
            {
                return nearTexture;
            }
            set
            {
                // Only the field is stored here. The new value takes effect on the next switch to
                // the nearby state.
                nearTexture = value;
            }
        }

        /// <summary>
        /// This is the threshold in world units. A ship counts as near only when its distance is
        /// strictly less than this value.
        /// </summary>
        private float distance;

        #endregion Variables

        #region Methods
        /// <summary>
        /// The base class receives farTexture, so the tip always opens far on Enter.
        /// </summary>
        public ShowWhenNear(TutorialTip tutorialTip, float distance, string farTexture, string nearTexture) :
            base(tutorialTip, farTexture)
        {
            this.farTexture = farTexture;
            this.nearTexture = nearTexture;
            this.distance = distance;
            onShipPos = OnShipPos;

            // The final step picks between a 1 s wait and a 0.5 s wait according to IsShipNearby.
            // While either wait runs the sequence is not stopped, so Update makes no new check.
            changeStateInv = new ExSequence(
                new ExFuncInterval(InitCloseTip),
                closeTipInv,
                new ExFuncInterval<string>(InitOpenTip, farTexture),
                openTipInv,
                new ExConditionalInterval(new ExWaitInterval(1f),new ExWaitInterval(0.5), IsShipNearby)
            );
        }

        private void StopAllIntervals()
        {
            enterInv.Stop();
            changeStateInv.Stop();
            leaveInv.Stop();
        }

        private void OnShipPos(Vector3 shipPos)
        {
            this.shipPos = shipPos;
        }

        private Vector3 GetShipPos()
        {
            // The request carries the onShipPos callback. The returned value is whatever OnShipPos
            // stored last.
            ExMessenger.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", onShipPos);
            return shipPos;
        }

        private bool IsShipNearby()
        {
            return shipState == ShipState.ShipNearby;
        }

        public override void Enter()
        {
            StopAllIntervals();
            enterInv.Play();
            // The state is reset to far, so a ship that is already close triggers a switch on the
            // first Update that finds the switch sequence stopped.
            shipState = ShipState.ShipFarAway;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            if (changeStateInv.GetStatus() == ExInterval.Status.Stop)
            {
                Vector3 dir = GetShipPos();
                Vector3 dirNormal = tutorialTip.Root.GetWorldPosition();
                // For example, with distance 10 a ship 8 units from the tip root counts as near,
                // while one 10 units away counts as far.
                if (Vector3.Distance(dir, dirNormal) < distance)
                {
                    if (shipState != ShipState.ShipNearby)
                    {
                        shipState = ShipState.ShipNearby;
                        ((ExFuncInterval<string>)changeStateInv.Children[2]).Arg = nearTexture;
                        changeStateInv.Play();
                    }
                }
                else
                {
                    if (shipState != ShipState.ShipFarAway)
                    {
                        shipState = ShipState.ShipFarAway;
                        ((ExFuncInterval<string>)changeStateInv.Children[2]).Arg = farTexture;
                        changeStateInv.Play();
                    }
                }
            } 
        }

        /// <summary>
        /// Leave stops any open or switch animation first, so the close sequence is the only one
        /// playing.
        /// </summary>
        public override void Leave()
        {
            StopAllIntervals();
            leaveInv.Play();
        }

         #endregion Methods
    }
}
