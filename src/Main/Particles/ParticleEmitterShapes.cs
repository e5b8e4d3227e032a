using UnityEngine;

public partial class ParticleSystem2DManager
{
	// Where a new particle starts and where it heads, for the emit shapes other than the cone: it starts inside the
	// shape and heads away from its middle (m_outDir) or towards it.
	public partial class ParticleEmitter
	{
		// On a ring between the radii m_emitCone[0] and m_emitCone[1] (a disc when the first is 0).
		private void GetCirclePosDir(ref Vector3 pos, ref Vector3 dir, EngineData.ParticleEmitterData data)
		{
			float angle = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
			float radius = UnityEngine.Random.Range(data.m_emitCone[0], Mathf.Max(data.m_emitCone[0], data.m_emitCone[1]));
			dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
			pos = dir * radius;
			if (!data.m_outDir)
			{
				dir = -dir;
			}
		}

		// Anywhere in the box m_emitBox, centred on the emitter.
		private void GetBoxPosDir(ref Vector3 pos, ref Vector3 dir, EngineData.ParticleEmitterData data)
		{
			Vector3 half = data.m_emitBox * 0.5f;
			pos = new Vector3(UnityEngine.Random.Range(-half.x, half.x), UnityEngine.Random.Range(-half.y, half.y), UnityEngine.Random.Range(-half.z, half.z));
			SetDirFromCentre(pos, ref dir, data);
		}

		// On the outline of the flat rectangle m_emitBox.x by m_emitBox.y, heading across the edge it starts on.
		private void GetRectPosDir(ref Vector3 pos, ref Vector3 dir, EngineData.ParticleEmitterData data)
		{
			float w = data.m_emitBox.x;
			float h = data.m_emitBox.y;
			float along = UnityEngine.Random.Range(0f, 2 * (w + h));
			if (along < w)
			{
				pos = new Vector3(along - w * 0.5f, h * 0.5f, 0f);
				dir = Vector3.up;
			}
			else if (along < w + h)
			{
				pos = new Vector3(w * 0.5f, h * 0.5f - (along - w), 0f);
				dir = Vector3.right;
			}
			else if (along < 2 * w + h)
			{
				pos = new Vector3(w * 0.5f - (along - w - h), -h * 0.5f, 0f);
				dir = Vector3.down;
			}
			else
			{
				pos = new Vector3(-w * 0.5f, -h * 0.5f + (along - 2 * w - h), 0f);
				dir = Vector3.left;
			}
			if (!data.m_outDir)
			{
				dir = -dir;
			}
		}

		// Along the system's line (m_direction for m_length, set by the trap that fires it), heading along it,
		// or out to either side of it (m_outDir).
		private void GetLineSegPosDir(ref Vector3 pos, ref Vector3 dir, EngineData.ParticleEmitterData data, ParticleSystem system)
		{
			Vector3 line = system.m_direction;
			line.z = 0f;
			if (line.sqrMagnitude < 0.000001f)
			{
				line = new Vector3(-data.m_sinAngle, data.m_cosAngle, 0f);
			}
			line.Normalize();
			pos = line * UnityEngine.Random.Range(0f, system.m_length);
			if (data.m_outDir)
			{
				dir = Vector3.Cross(line, Vector3.forward);
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					dir = -dir;
				}
			}
			else
			{
				dir = line;
			}
		}

		private void SetDirFromCentre(Vector3 pos, ref Vector3 dir, EngineData.ParticleEmitterData data)
		{
			pos.z = 0f;
			if (pos.sqrMagnitude < 0.000001f)
			{
				dir = new Vector3(-data.m_sinAngle, data.m_cosAngle, 0f);
				return;
			}
			dir = data.m_outDir ? pos.normalized : -pos.normalized;
		}
	}
}
