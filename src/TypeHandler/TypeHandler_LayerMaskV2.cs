/*
 * V2 counterpart of the LayerMask handler, registered through LinkTypeHandlerV2 on a LinkHandlerV2
 * base, with the mask kept in a serialized field.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandlerV2(typeof(LayerMask), false)]
	internal sealed class TypeHandler_LayerMaskV2 : LinkHandlerV2<LayerMask>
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
