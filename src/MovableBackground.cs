/*
 * Wraps a background GameObject so it can be moved by a relative shift over a given time. It adds
 * a GuiControl and a MoveControlEffect to the object and re-raises the effect's finish event with
 * itself as sender, which lets LevelAnimManager's handlers cast the sender back.
 */
using System;
using UnityEngine;

class MovableBackground {
  public GameObject Owner;
  private Vector3 targetPos = new Vector3();
  private MoveControlEffect moveEffect;

  public MovableBackground(GameObject owner) {
    this.Owner = owner;
    this.Owner.AddComponent<GuiControl>();
    moveEffect = this.Owner.AddComponent<MoveControlEffect>();
    moveEffect.OnMoveFinish += onMoveFinish;
  }

  public event EventHandler OnMoveFinish;

  public void Move(Vector3 shiftPos, float moveTime) {
    if (moveEffect != null) {
      // The target is the current local position plus the shift, so each call moves the object
      // relative to where it is now.
      targetPos = Owner.transform.localPosition + shiftPos;
      moveEffect.Move(targetPos, moveTime);
    }
  }

  public void Pause(bool enable) {
    if (moveEffect != null) {
      moveEffect.Pause = enable;
    }
  }

  public void Stop() {
    if (moveEffect != null) {
      moveEffect.Stop();
    }
  }

  private void onMoveFinish(object sender, EventArgs e) {
    if (this.OnMoveFinish != null) {
      this.OnMoveFinish(this, EventArgs.Empty);
    }
  }

  public void Dispose() {
    if (moveEffect != null) {
      moveEffect.OnMoveFinish -= onMoveFinish;
      moveEffect.Dispose();
    }
    Owner = null;
  }
}
