/*
 * Defines the abstract base for ship commanders and a factory that picks a concrete subclass from
 * a captain-type byte and stores that byte on the result. Subclasses supply the per-frame
 * OnUpdate, the hostility switches, the battle start and end hooks and the escape and surrender
 * steps. They tell listeners about escape and surrender through the protected raiser methods.
 */
using System;
using System.Collections.Generic;
using BellaRo.AI;
using UnityEngine;
namespace BellaRo
{
	public abstract class Captain
	{
		/// <summary>
		/// These are the intended values for State, but its setter accepts any byte, so the
		/// property itself does not keep State within 1 to 5.
		/// </summary>
		public const byte STATE_NEUTRAL = 1; 
		public const byte STATE_HOSTILE = 2;
		public const byte STATE_WILL_ESCAPE = 3;
		public const byte STATE_ESCAPED = 4;
		public const byte STATE_SURRENDER = 5;

        public virtual byte CaptainType { get; private set; }

		public Team Team;
		
		public event Action OnWillEscape;
		public event Action OnDidEscape;
		public event Action OnSurrender;
		
		public float EscapeHullPercent;
		public float SurrenderHullPercent;
		
		private byte mState;
		public byte State { 
			get
			{
				return this.mState;
			}
			set
			{
				this.mState = value;
			}
		}
		
		public float PreparingTimeToEscape;
		protected float mEscapeCountdownTimer;

        internal System.Collections.Generic.List<Module> mFocusedAttackModules;

		/// <summary>
		/// Every path assigns a captain because default shares the first branch. Byte 0, the
		/// training type and any unrecognised byte all produce a WolfCaptain, so the assignment
		/// below never meets null. The requested byte is stored as given, so a WolfCaptain built
		/// from byte 0 holds CaptainType 0 rather than the wolf type.
		/// </summary>
		public static Captain CreateCaptain(byte captainType)
		{
            Captain captain = null;

            switch (captainType)
            {
                case 0: // none
                case Settings.CAPTAIN_TYPE_TRAINING_CAPTAIN: // normal
                default:
                    captain = new WolfCaptain();
                    break;

                case Settings.CAPTAIN_TYPE_WOLF_CAPTAIN: // challenging
                    captain = new WolfCaptain();
                    break;

                case Settings.CAPTAIN_TYPE_PIRATE_CAPTAIN: // AI commander
                    captain = new PirateCaptain();
                    break;

                case Settings.CAPTAIN_TYPE_REBEL_CAPTAIN: // elite
                    captain = new RebelCaptain();
                    break;

                case Settings.CAPTAIN_TYPE_SHIP_EVALUATE_CAPTAIN: // ship evaluation
                    captain = new ShipEvaluateCaptain();
                    break;

                case Settings.CAPTAIN_TYPE_REMOTE: // remote
                    captain = new BellaRo.AI.RemoteCaptain();
                    break;
            }

            captain.CaptainType = captainType;
            return captain;
        }

		public abstract void OnUpdate (float deltaTime);
		
		public abstract void MakeHostile();
		public abstract void MakeNeutral();
		
		/// <summary>
		/// Each raiser checks for subscribers first, because invoking an event that has no handlers
		/// throws.
		/// </summary>
		protected void RaiseEventOnWillEscape()
		{
			if (this.OnWillEscape != null)
			{
				this.OnWillEscape();
			}
		}
		protected void RaiseEventOnDidEscape()
		{
			if (this.OnDidEscape != null)
			{
				this.OnDidEscape();
			}
		}
		protected void RaiseEventOnSurrender()
		{
			if (this.OnSurrender != null)
			{
				this.OnSurrender();
			}
		}
		
		/// <summary>
		/// The base class never calls these itself; subclasses implement and invoke them.
		/// </summary>
		protected abstract void WillEscape();
		protected abstract void DidEscape();
		protected abstract void Surrender();

        public abstract void OnBattleStart();
        public abstract void OnBattleEnd();
    }
}
