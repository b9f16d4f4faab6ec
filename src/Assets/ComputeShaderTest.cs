/*
 * Runs an agent simulation on the GPU. Start lays out a grid of circles, seeds agents inside them,
 * creates two random-write textures and uploads the agents to a buffer that lives until OnDestroy.
 * Each FixedUpdate calls ProcessComputeShader simulationSpeed times. Each call dispatches the
 * CSMain agent kernel and then the Diffuse kernel, passing the circles through a temporary buffer
 * that is read back afterwards. OnRenderImage shows the trail texture on screen. While playing,
 * holding the left mouse button runs DrawPixel to paint food into foodTexture at the cursor.
 */
using UnityEngine;

public class ComputeShaderTest : MonoBehaviour
{

    public ComputeShader computeShader;
    public RenderTexture renderTexture;
    public RenderTexture foodTexture;
    public int width = 1920;
    public int height = 1080;
    public int simulationSpeed;
    public float moveSpeed;
    public float turnSpeed;
    public float diffuseRate;
    public Vector4 decaySpeed;
    public int numberOfAgents;
    public int circlesRows;
    public int circlesColumns;
    Agent[] agents;
    Circle[] circles;
    ComputeBuffer agentsBuffer;

    [HideInInspector]
    public bool playing = false;

    private Vector2Int lastSpawnPosition = Vector2Int.zero;

    public void SetMoveSpeed(float value) { moveSpeed = value; }
    public void SetTurnSpeed(float value) { turnSpeed = value; }
    public void SetDiffuseRate(float value) { diffuseRate = value; }
    /// <summary>
    /// Only the y component changes; x, z and w keep their current values.
    /// </summary>
    public void SetGDecaySpeed(float value) { decaySpeed = new Vector4(decaySpeed.x, value, decaySpeed.z, decaySpeed.w); }
    public void SetBDecaySpeed(float value) { decaySpeed = new Vector4(decaySpeed.x, decaySpeed.y, value, decaySpeed.w); }

    void Start()
    {
        InitCircles();
        InitAgents();
        InitRenderTexture();
        InitAgentBuffer();
        ProcessComputeShader(Time.deltaTime);
    }

    private void OnDestroy()
    {
        agentsBuffer.Dispose();
    }

    void InitCircles()
    {
        // The AudioManager values overwrite whatever circlesRows and circlesColumns held in the
        // inspector. The returned flag is not checked.
        AudioManager.THIS.GetCircles(out circlesRows, out circlesColumns);
        circles = new Circle[circlesRows * circlesColumns];
        // Circles sit on evenly spaced interior grid points. For example, 1920 wide with 5 columns
        // gives dx = 320, so centres are at x = 320 to 1600. 1080 high with 5 rows gives dy = 180,
        // so y = 180 to 900.
        int dx = width / (circlesColumns + 1);
        int dy = height / (circlesRows + 1);
        for (int i = 0; i < circlesRows; ++i)
        {
            for (int j = 0; j < circlesColumns; ++j)
            {
                // Row-major layout: row i, column j goes to index i * columns + j.
                circles[i * circlesColumns + j] = RandomizedCircle((1 + j) * dx, (1 + i) * dy);
            }
        }
    }

    Circle RandomizedCircle(int x, int y)
    {
        // The int overload of Random.Range excludes its maximum. The radius is therefore 50 to 59,
        // each offset is -2 to 1, and the thickness is always 3.
        float radius = Random.Range(50, 60);
        int posX = Random.Range(-2, 2);
        int posY = Random.Range(-2, 2);
        float thickness = Random.Range(3, 4);
        return new Circle
        {
            center = new Vector2Int(x + posX, y + posY),
            radius = radius,
            thickness = thickness,
        };
    }

    Agent RandomAgentInCircle(Circle circle)
    {
        // Scaling to 80% of the radius keeps every start point inside the circle. The agent
        // remembers its circle's centre.
        Vector2 position = circle.center + Random.insideUnitCircle * circle.radius * 0.8f;
        float angle = Random.Range(-Mathf.PI, Mathf.PI);
        return new Agent
        {
            position = position,
            angle = angle,
            circleCenter = circle.center,
            hasFood = 0,
        };
    }

    Agent RandomAgent()
    {
        // The int overload excludes the maximum, so x runs from 0 to width-2.
        int x = Random.Range(0, width-1);
        int y = Random.Range(0, height-1);
        float angle = Random.Range(-Mathf.PI, Mathf.PI);
        return new Agent
        {
            position = new Vector2(x, y),
            angle = angle,
            circleCenter = new Vector2Int(x, y),
            hasFood = 0,
        };
    }

    void InitAgents()
    {
        // Guards the division below against zero circles, which happens when rows or columns is 0.
        if (circles.Length == 0)
        {
            Debug.LogError("Circles have to be initialized before agents");
            return;
        }

        agents = new Agent[numberOfAgents];
        // Each circle gets an equal contiguous block of agents. For example, 1010 agents and 25
        // circles give 40 per circle, which fills indices 0 to 999; the 10 left over spawn at
        // random.
        int agentsPerCircle = numberOfAgents / circles.Length;
        for (int j = 0; j < circles.Length; j++)
        {
            for (int i = 0; i < agentsPerCircle; ++i)
            {
                agents[i + j * agentsPerCircle] = RandomAgentInCircle(circles[j]);
            }
        }

        //init rest of the agents
        for(int i = agentsPerCircle * circles.Length; i<numberOfAgents; ++i)
        {
            agents[i] = RandomAgent();
        }

    }

    private void InitRenderTexture()
    {
        // enableRandomWrite has to be set before Create so the kernels can write to the texture.
        renderTexture = new RenderTexture(width, height, 24);
        renderTexture.enableRandomWrite = true;
        renderTexture.Create();
        foodTexture = new RenderTexture(width, height, 24);
        foodTexture.enableRandomWrite = true;
        foodTexture.Create();
    }

    private void InitAgentBuffer()
    {
        // The stride must match the kernel's struct layout, and Agent.GetSize supplies it.
        agentsBuffer = new ComputeBuffer(agents.Length, Agent.GetSize());
        agentsBuffer.SetData(agents);
    }

    private void ProcessComputeShader(float deltaTime)
    {
        //trail map
        computeShader.SetFloat("moveSpeed", moveSpeed);
        computeShader.SetFloat("turnSpeed", turnSpeed);
        computeShader.SetFloat("deltaTime", deltaTime);
        computeShader.SetFloat("time", Time.time);
        computeShader.SetFloat("diffuseRate", diffuseRate);
        computeShader.SetFloats("decaySpeed", new float[] { decaySpeed.x, decaySpeed.y, decaySpeed.z, decaySpeed.w });
        computeShader.SetInt("agentsSize", agents.Length);
        computeShader.SetInt("width", width);
        computeShader.SetInt("height", height);
        computeShader.SetInt("mouseX", (int)Input.mousePosition.x);
        computeShader.SetInt("mouseY", (int)Input.mousePosition.y);
        computeShader.SetInt("numOfCircles", circles.Length);

        int kernelHandleUpdateAgent = computeShader.FindKernel("CSMain");

        computeShader.SetTexture(kernelHandleUpdateAgent, "DiffusedMap", renderTexture);
        computeShader.SetTexture(kernelHandleUpdateAgent, "FoodMap", foodTexture);
        computeShader.SetBuffer(kernelHandleUpdateAgent, "Agents", agentsBuffer);
        // The circle buffer is temporary. It is created, filled and disposed within this call.
        ComputeBuffer circlesBuffer = new ComputeBuffer(circles.Length, Circle.GetSize());
        circlesBuffer.SetData(circles);
        computeShader.SetBuffer(kernelHandleUpdateAgent, "Circles", circlesBuffer);

        // The group count is integer division; 1000 agents give 62 groups.
        computeShader.Dispatch(kernelHandleUpdateAgent, agents.Length / 16, 1, 1);

        // Diffuse and decay map
        int diffuseKernel = computeShader.FindKernel("Diffuse");

        computeShader.SetTexture(diffuseKernel, "DiffuseMap", renderTexture);
        computeShader.SetTexture(diffuseKernel, "FoodDMap", foodTexture);
        // Diffuse receives the same circle buffer under a different name.
        computeShader.SetBuffer(diffuseKernel, "circles", circlesBuffer);

        // A 1920 x 1080 texture gives 240 x 135 groups.
        computeShader.Dispatch(diffuseKernel, renderTexture.width / 8, renderTexture.height / 8, 1);

        // Reading back before Dispose lets GPU-side changes to the circles carry into the next
        // upload. GetData waits for the GPU.
        circlesBuffer.GetData(circles);
        circlesBuffer.Dispose();
    }

    void FixedUpdate()
    {
        if (renderTexture == null)
        {
            InitRenderTexture();
        }

        float deltaTime = Time.fixedDeltaTime;

        // This loop runs whether or not playing is set. A simulationSpeed of 0 runs no pass, which
        // freezes the simulation.
        for (int i = 0; i < simulationSpeed; i++)
        {
            ProcessComputeShader(deltaTime);
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (renderTexture == null)
        {
            InitRenderTexture();
        }

        // The incoming source image is ignored, and only the trail texture is shown.
        Graphics.Blit(renderTexture, destination);
    }

    private void DrawFood(Vector2Int spawnPos)
    {
        computeShader.SetInts("newFoodPos", new int[] { spawnPos.x, spawnPos.y });

        int drawFoodKernel = computeShader.FindKernel("DrawPixel");

        computeShader.SetTexture(drawFoodKernel, "FoodNewMap", foodTexture);

        // The kernel is dispatched as one group for the single point in newFoodPos.
        computeShader.Dispatch(drawFoodKernel, 1, 1, 1);
    }
    private void Update()
    {
        if (!playing)
            return;

        if(Input.GetMouseButton(0))
        {
            var vec = Input.mousePosition;
            var pos = new Vector2Int((int)vec.x, (int)vec.y);
            // While the cursor stays on the same pixel, the button being held down draws nothing
            // more.
            if (pos == lastSpawnPosition)
                return;
            lastSpawnPosition = pos;
            DrawFood(pos);
        }
    }
}
