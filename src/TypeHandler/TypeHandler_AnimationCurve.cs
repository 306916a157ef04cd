/*
 * Link handler registered for AnimationCurve only, not for derived types; it keeps the curve in a
 * Unity-serialized field and reads and writes it through PersistentValue unchanged.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(AnimationCurve), false)]
	internal sealed class TypeHandler_AnimationCurve : LinkHandler<AnimationCurve>
	{
		[SerializeField]
		private AnimationCurve curve		= new AnimationCurve();

        protected override AnimationCurve PersistentValue
        {
            get
            {
                return curve;
            }

            set
            {
                curve = value;
            }
        }
    }
}
