/*
 * Link handler registered for Gradient only, not for derived types; the gradient lives in a
 * Unity-serialized field that PersistentValue reads and writes directly.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(Gradient), false)]
	internal sealed class TypeHandler_Gradient : LinkHandler<Gradient>
	{
		[SerializeField]
		private Gradient gradient		= new Gradient();

        protected override Gradient PersistentValue
        {
            get
            {
                return gradient;
            }

            set
            {
                gradient = value;
            }
        }
    }
}
