Shader "Hidden/Outline"
{
	SubShader
	{
		Pass
		{
			ZWrite Off
			ZTest Always
			Cull Off
			Blend SrcAlpha OneMinusSrcAlpha

			HLSLPROGRAM
			#pragma vertex Vert
			#pragma fragment Frag
			#pragma target 4.5
			#include "Packages/com.unity.render-pipelines.high-definition/Runtime/RenderPipeline/RenderPass/CustomPass/CustomPassCommon.hlsl"

			TEXTURE2D_X(_OutlineBuffer);
			float4 _OutlineColor;
			float _Threshold;

			bool HasObject(int2 pixel)
			{
				float3 color = LOAD_TEXTURE2D_X(_OutlineBuffer, pixel).rgb;
				return max(color.r, max(color.g, color.b)) > _Threshold;
			}

			float4 Frag(Varyings varyings) : SV_Target
			{
				UNITY_SETUP_STEREO_EYE_INDEX_POST_VERTEX(varyings);
				int2 pixel = int2(varyings.positionCS.xy);
				bool nearObject = false;
				for (int i = 0; i < 9; i++)
				{
					nearObject = nearObject || HasObject(pixel + int2(i % 3 - 1, i / 3 - 1));
				}
				// Opaque only outside every object and next to one.
				return float4(_OutlineColor.rgb, nearObject && !HasObject(pixel));
			}
			ENDHLSL
		}
	}
}
