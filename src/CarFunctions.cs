/*
 * Forwards a controls toggle to the play screen's current car, doing nothing when there is none.
 */
using UnityEngine;
using Assets.Code.Screens;

namespace Assets.Code {
  class CarFunctions : MonoBehaviour {
    public void setControlsActive(bool active) {
      var car = PlayScreen.instance.car;
      if (car == null) return;
      car.setControlsActive(active);
    }
  }
}
