/*
 * Link handler for Vector3Int without the inherited flag; the vector is kept in a serialized
 * field, initially zero, behind PersistentValue.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(Vector3Int), false)]
	internal sealed class TypeHandler_Vector3Int : LinkHandler<Vector3Int>
	{
		[SerializeField]
		private Vector3Int vec3		= new Vector3Int();

        protected override Vector3Int PersistentValue
        {
            get
            {
                return vec3;
            }

            set
            {
                vec3 = value;
            }
        }
    }
}
