/*
 * Maps each blend mode value to a pair of Unity blend factors kept in one shared static table, and
 * writes that pair onto a material. Apply reads the pair at index value*2 and Override rewrites
 * it. An override therefore changes what every later Apply call sets for that mode.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace FairyGUI
{
    public class BlendModeUtils
    {
        /// <summary>
        /// Two entries per mode, source factor then destination factor. They are floats because
        /// Material.SetFloat takes floats. Row order must follow the enum's numeric order, since
        /// Apply indexes by value*2. The table holds twelve pairs, so a mode value of 12 or more
        /// throws IndexOutOfRangeException.
        /// </summary>
        static float[] Factors = new float[]{
		    (float)UnityEngine.Rendering.BlendMode.SrcAlpha, (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,//Normal
		    (float)UnityEngine.Rendering.BlendMode.One,       (float)UnityEngine.Rendering.BlendMode.One,            //None
		    (float)UnityEngine.Rendering.BlendMode.SrcAlpha,       (float)UnityEngine.Rendering.BlendMode.One,       //Add
		    (float)UnityEngine.Rendering.BlendMode.DstColor,          (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,  //Multiply
		    (float)UnityEngine.Rendering.BlendMode.One,          (float)UnityEngine.Rendering.BlendMode.OneMinusSrcColor,
		    (float)UnityEngine.Rendering.BlendMode.Zero,      (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
		    (float)UnityEngine.Rendering.BlendMode.Zero,           (float)UnityEngine.Rendering.BlendMode.SrcAlpha,
		    (float)UnityEngine.Rendering.BlendMode.OneMinusDstAlpha, (float)UnityEngine.Rendering.BlendMode.DstAlpha,
		    (float)UnityEngine.Rendering.BlendMode.One,       (float)UnityEngine.Rendering.BlendMode.Zero,

		    (float)UnityEngine.Rendering.BlendMode.SrcAlpha,       (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
		    (float)UnityEngine.Rendering.BlendMode.SrcAlpha,       (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
		    (float)UnityEngine.Rendering.BlendMode.SrcAlpha,       (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
	    };

        public static void Apply(Material mat, BlendMode blendMode)
        {
            // Example: mode value 3 gives indices 6 and 7, the pair labelled Multiply, so the
            // material gets DstColor and OneMinusSrcAlpha.
            int i = (int)blendMode * 2;
            mat.SetFloat("_BlendSrcFactor", Factors[i]);
            mat.SetFloat("_BlendDstFactor", Factors[i + 1]);
        }

        /// <summary>
        /// Only the shared table changes. Materials already set keep their old factors until Apply
        /// runs on them again. The enum values are cast to int and then widen to float on
        /// assignment.
        /// </summary>
        public static void Override(BlendMode blendMode, UnityEngine.Rendering.BlendMode srcFactor, UnityEngine.Rendering.BlendMode dstFactor)
        {
            int i = (int)blendMode * 2;
            Factors[i] = (int)srcFactor;
            Factors[i + 1] = (int)dstFactor;
        }
    }
}
