using UnityEngine;
using System.Runtime.CompilerServices;

namespace MonsterLove.StateMachine {
	public interface IStateMachine {
		MonoBehaviour Component { get; }
		StateMapping CurrentStateMap { get; }
		bool IsInTransition { get; }
	}
	
	/// <summary>
	/// Safe is 0, so an unset StateTransition value defaults to waiting for the current state to
	/// exit.
	/// </summary>
	public enum StateTransition {
		/// <summary>
		/// The current state must exit before the next state can enter.
		/// </summary>
		Safe,
		
		/// <summary>
		/// The current state will be immediately replaced when a new state is requested.
		/// </summary>
		Overwrite 
	}
}
