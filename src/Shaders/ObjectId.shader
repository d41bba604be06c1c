Shader "Hidden/ObjectId"
{
	SubShader
	{
		Pass
		{
			// No blending: the tracker's key needs the alpha too.
			Blend Off
			ZWrite On
			ZTest LEqual

			HLSLPROGRAM
			#pragma vertex Vert
			#pragma fragment Frag
			#include "Packages/com.unity.render-pipelines.core/ShaderLibrary/Common.hlsl"
			#include "Packages/com.unity.render-pipelines.high-definition/Runtime/ShaderLibrary/ShaderVariables.hlsl"

			// Set by SelectableRenderersProvider.
			float4 _ObjectId;

			float4 Vert(float3 positionOS : POSITION) : SV_POSITION
			{
				return TransformObjectToHClip(positionOS);
			}

			float4 Frag() : SV_Target
			{
				return _ObjectId;
			}
			ENDHLSL
		}
	}
}
