using UnityEngine;

/// <summary>
/// The soda water's surface, on LevelDataMapUtil.m_goSoda1. setWaterTop (through
/// LevelDataMapUtil.waterRise, when SodaUtil.useSodaBottle raises the soda) gives the new top, a
/// world y; the surface moves toward it at m_fRiseSpeed and the object's y follows it. Both tops
/// start where the scene puts them.
/// </summary>
public class Water2DScript : MonoBehaviour
{
	public float m_fRiseSpeed = 1f;
	public float m_fWaterTop = 0f;
	public float m_fCurTop = 0f;

	public void setWaterTop(float top)
	{
		m_fWaterTop = top;
	}

	void Update()
	{
		if (m_fCurTop == m_fWaterTop)
		{
			return;
		}
		float step = m_fRiseSpeed * Time.deltaTime;
		if (Mathf.Abs(m_fWaterTop - m_fCurTop) <= step)
		{
			m_fCurTop = m_fWaterTop;
		}
		else
		{
			m_fCurTop += m_fWaterTop > m_fCurTop ? step : -step;
		}
		Vector3 pos = transform.position;
		transform.position = new Vector3(pos.x, m_fCurTop, pos.z);
	}
}
