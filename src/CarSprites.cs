using com.tinylabproductions.TLPLib.Extensions;
using UnityEngine;

namespace Assets.Code {
  /// <summary>
  /// The look of a car: body and wheel sprites (child renderers), optional exhaust particles and
  /// engine sound.
  /// </summary>
  public class CarSprites : MonoBehaviour {
    public SpriteRenderer bodySprite, leftWheelSprite, rightWheelSprite;
    public ParticleSystem particles;
    public CarAudio customAudio;

    /// <summary>
    /// Moves itself under the car's body and puts its sprites on the body and wheels.
    /// </summary>
    public void init(BaseCar car) {
      transform.SetParent(car.body.transform, false);
      setSprite(car.body, bodySprite);
      setSprite(car.leftWheel, leftWheelSprite);
      setSprite(car.rightWheel, rightWheelSprite);
    }

    static void setSprite(Rigidbody2D part, SpriteRenderer sprite) {
      part.gameObject.EnsureComponent<SpriteRenderer>().sprite = sprite.sprite;
      Destroy(sprite);
    }

    public void rotateWheels(float degrees) {
      leftWheelSprite.transform.localEulerAngles += new Vector3(0, 0, degrees);
      rightWheelSprite.transform.localEulerAngles += new Vector3(0, 0, degrees);
    }
  }
}
