/*
 * Builds a grid of tile objects that fills the screen and, each frame while the assigned
 * AudioSource is playing, turns its spectrum into a bar graph on that grid. Enabling the component
 * sizes the sample buffer and spawns the tiles column by column, and disabling it destroys them.
 * Update sums a run of spectrum bins for each column and colours that column from green to red by
 * the sum. It also fades each tile by its row and hides tiles too faint to see. The
 * m_bGridInitialized flag keeps Update idle until the grid exists.
 */
using UnityEngine;

public class MusicVisualizer : MonoBehaviour {
	
	// Amount of samples in this visualization
	[SerializeField] private int m_iCircleAmount = 32;
    [SerializeField] private GameObject m_goVisualizationPlanePrefab;
	[SerializeField] private int m_iNumSamples = 1024;

    [SerializeField] private int m_iAmpMulti = 10;

    [SerializeField] private float m_fAlphaMult = 10;
    [SerializeField] private int m_iShowNumSamples = 160;
    public AudioSource MusicSource { get; set; }
	
	// counters
	int m_iCount = 0;
    int m_iInnerCount = 0;
    private float m_fAlpha;
	private float m_fAmp;
    private float[] m_arrSpectrumData;
    private Transform[][] m_arrTiles;
    private bool m_bGridInitialized = false;

    private void OnEnable()
    {
        m_bGridInitialized = false;
        Init();
    }
    private void OnDisable()
    {
        Destroy();
    }

    public void Init()
    {
        // Unity's GetSpectrumData takes a power-of-two buffer, so a set value such as 1000 is
        // moved to 1024 before the array is made.
        m_iNumSamples = Mathf.ClosestPowerOfTwo(m_iNumSamples);

        m_arrSpectrumData = new float[m_iNumSamples];

        initGrid();
    }
    public void Destroy()
    {
        // The one-argument Destroy call resolves to UnityEngine.Object.Destroy, not to this
        // parameterless method.
        for (int i = 0; i < m_arrTiles.Length; ++i)
            for (int j = 0; j < m_arrTiles[i].Length; ++j)
                Destroy(m_arrTiles[i][j].gameObject);
        m_arrTiles = null;
        m_arrSpectrumData = null;
        m_bGridInitialized = false;
    }

	private void initGrid()
	{
		// some calculations to get it fitted into the box
		Quaternion spawnQuat = Quaternion.Euler(new Vector3(-90.0f,0.0f,0.0f));
        // Tile width in pixels is the screen width split into m_iCircleAmount columns and rounded
        // up, so 1280 / 32 gives 40. scaleAdjust divides by 10f, so 40 gives 4, and a prefab ten
        // units across then spans one tile.
        int tileWidth = Mathf.CeilToInt((float)Screen.width / m_iCircleAmount);
        float scaleAdjust = tileWidth / 10f;
        Vector3 scaleVector = new Vector3(scaleAdjust, scaleAdjust, scaleAdjust);
        int halfImgLength = (tileWidth / 2);
        // The offsets put the screen centre at the world origin. With a 1280x720 screen and
        // 40-wide tiles, the first column sits at x = 20 - 640 = -620 and the last at 1240 - 620 =
        // 620.
        int widthOffset = halfImgLength - (Screen.width / 2);
        int heightOffset = halfImgLength - (Screen.height / 2);
        var visualization = new GameObject("Visualization").transform;

        int i = 0, j = 0;
        // One slot for each step of the loops below, e.g. 1260 / 40 gives 32 columns.
        int widthCount = Mathf.CeilToInt((float)(Screen.width - halfImgLength) / tileWidth);
        int heightCount = Mathf.CeilToInt((float)(Screen.height - halfImgLength) / tileWidth);

        m_arrTiles = new Transform[widthCount][];
        // Positions are in pixel units. i counts columns and j counts rows, and each grows by one
        // per loop step so it matches the slot counts above.
        for (int wCount = 0; wCount < Screen.width - halfImgLength; wCount += tileWidth)
        {
            j = 0;
            m_arrTiles[i] = new Transform[heightCount];
            for (int hCount = 0; hCount < Screen.height - halfImgLength; hCount += tileWidth)
            {
                GameObject go = (GameObject)Instantiate(m_goVisualizationPlanePrefab,
                    new Vector3(wCount + widthOffset, hCount + heightOffset, 0), spawnQuat);
                go.name = wCount + "|" + hCount;
                go.transform.localScale = scaleVector;
                go.transform.parent = visualization;
                m_arrTiles[i][j] = go.transform;
                j++;
            }
            i++;
        }

        m_bGridInitialized = true;
	}

	// get samples, update audiovisuals
	void Update () {

        if (!m_bGridInitialized) return;

        if (MusicSource == null || !MusicSource.isPlaying || MusicSource.volume <= 0) 
            return;

        MusicSource.GetSpectrumData(m_arrSpectrumData, 0, FFTWindow.BlackmanHarris);

        m_iCount = 0;
        // m_iShowNumSamples is held between m_iCircleAmount and m_iNumSamples, so every column
        // gets at least one bin and the reads stay inside the buffer.
        m_iShowNumSamples = m_iShowNumSamples <= m_iCircleAmount ? m_iCircleAmount : m_iShowNumSamples;
		m_iShowNumSamples = m_iShowNumSamples >= m_iNumSamples ? m_iNumSamples : m_iShowNumSamples;
		
		// loop through the data to visualize
        int i = 0;
        Transform tile;
        float amp;
        Color color = new Color(0, 0, 0, 0);
        // With 160 bins over 32 columns, each column sums 5 bins and the while loop runs 160 / 5 =
        // 32 times, once per column.
        int samplesPerColumn = m_iShowNumSamples / m_iCircleAmount;
        Vector3 scale = new Vector3();
		while (m_iCount < m_iShowNumSamples) 
		{
			// sum up the spectrum data belonging to this column
            m_fAmp = m_arrSpectrumData[m_iCount];
            for (int j = m_iCount + 1; j < m_iCount + samplesPerColumn; ++j)
                m_fAmp += m_arrSpectrumData[j];

            color = Color.green;
            // Red grows with the summed amplitude and green shrinks by the same amount. A sum of
            // 0.05 gives red 0.5 and green 0.5, and any sum of 0.1 or more is pure red.
            float redAmp = Mathf.Clamp01(m_fAmp * 10f);
            color.r = redAmp;
            color.g -= redAmp;

            m_iInnerCount = 0;
            for (m_iInnerCount = 0; m_iInnerCount < m_arrTiles[i].Length; ++m_iInnerCount)
            {
                // Row 0 is always opaque, and higher rows fade with the square of their index.
                // With a sum of 0.05 and m_fAlphaMult 10, row 1 gets 0.5, row 2 gets 0.125 and row
                // 8 gets about 0.0078.
                if (m_iInnerCount != 0)
                    m_fAlpha = Mathf.Clamp01((m_fAmp / (m_iInnerCount * m_iInnerCount)) * m_fAlphaMult);
                else m_fAlpha = 1f;

                amp = m_fAmp * m_iAmpMulti;

                color.a = m_fAlpha;
                scale.Set(amp, amp, amp);

                tile = m_arrTiles[i][m_iInnerCount];
                // Tiles under 0.01 alpha are switched off instead of being drawn transparent, so
                // in the example above rows from 8 upward are hidden.
                if (m_fAlpha >= 0.01f)
                {
                    if (!tile.renderer.enabled)
                        tile.renderer.enabled = true;
                }
                else if (tile.renderer.enabled)
                    tile.renderer.enabled = false;

                // This replaces the scale set in initGrid, so every tile of a column takes the
                // same size: the sum times m_iAmpMulti.
                tile.localScale = scale;
                tile.renderer.material.SetColor("_TintColor", color);
            }			
			
			// if at end of rink length, spread visualizations on a new rink
            i = i + 1 < m_arrTiles.Length ? i + 1 : i;
			
			// add to counters
            m_iCount += samplesPerColumn;
		}
	}
}
