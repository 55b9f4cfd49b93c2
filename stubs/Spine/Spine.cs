// Stand-in for the skeletal animation runtime: a skeleton of named slots and an animation component.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine {
  public class SlotData { public string Name; }
  public class Attachment { public string Name; }
  public class Slot { public SlotData data; public Attachment Attachment; }
  public class Skeleton { public List<Slot> Slots = new List<Slot>(); }
}

namespace Spine.Unity {
  public delegate void UpdateBonesDelegate(SkeletonRenderer renderer);

  [AttributeUsage(AttributeTargets.Field)]
  public class SpineAnimationAttribute : Attribute { }

  public class SkeletonRenderer : MonoBehaviour {
    public string[] slotNames = new string[0];
    Skeleton skeleton;
    // Each instance makes its own slots, every one showing an attachment named after it.
    public Skeleton Skeleton => skeleton ??= new Skeleton {
      Slots = slotNames.Select(n => new Slot { data = new SlotData { Name = n }, Attachment = new Attachment { Name = n } }).ToList()
    };
  }

  public class SkeletonAnimation : SkeletonRenderer {
    public float timeScale = 1;
    public string AnimationName;
    public event UpdateBonesDelegate UpdateComplete;
    void Update() => UpdateComplete?.Invoke(this);
  }
}
