using UnityEngine;

namespace BrataRen.PaintTower {

	// sits on the "Game Controller" object beside GameController
	public class InputController : MonoBehaviour {
	}
}
