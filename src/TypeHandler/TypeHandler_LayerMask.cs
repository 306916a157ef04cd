/*
 * Link handler registered for LayerMask with the inherited flag off; the mask is held in a
 * serialized field behind PersistentValue.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(LayerMask), false)]
	internal sealed class TypeHandler_LayerMask : LinkHandler<LayerMask>
	{
		[SerializeField]
		private LayerMask mask		= new LayerMask();

        protected override LayerMask PersistentValue
        {
            get
            {
                return mask;
            }

            set
            {
                mask = value;
            }
        }
    }
}
