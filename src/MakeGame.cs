/*
 * Runs a lane-switching ride. Awake freezes time and keeps the screen awake. Open activates the
 * chosen vehicle, scales speed and turn rate by level and starts the engine, and GameOver banks
 * the score and freezes time again. Each frame Update advances the start delay, the speed and the
 * score, and LateUpdate moves moveContainer forward and shifts the player between the
 * positionPoints lanes. The flags go in order: isStart when the engine starts, canMove once the
 * start delay ends, and isMove when the player toggles throttle. Throttle needs canMove, and lane
 * changes need both canMove and isMove.
 */
using UnityEngine;

public class MakeGame : MonoBehaviour
{
    public static MakeGame Instance;

    [Header("Game Items")]
    public GameObject[] gameItems;
	public GameObject activeGameItem;
	public GameObject[] rudders;
    public int itemIndex;

    [Header("Transmission Controller")]
    public UI2DSprite TransmissionState;
    public Sprite moveOn;
    public Sprite moveOff;

    [Header("Key Engine")]
    public UI2DSprite keyState;
    public Sprite startMotor;

    [Header("Game Sounds")]
    public AudioClip startEngine;
    [Header("Game Sounds")]
    public AudioClip engineIdle;
    public AudioClip seaSound;

    [Header("Player")]
    public GameObject player;
    public GameObject moveContainer;

    [Header("Turning")]
    public Transform[] positionPoints;
    public Transform target;
    bool isTurning;
    public float turnSpeed;
    public float maxTurnRotation;
    float stepTurnRotation;
    /// <summary>
    /// Index into positionPoints for the current lane; it starts at 1, the second point.
    /// </summary>
    int currentIndex = 1;
    int maxIndex = 0;
    int prevIndex = 0;
    float fullDistanceTurn = 0;
    float halfDistanceTurn = 0;
    float currentDistance = 0;
    Quaternion targetRot;

    //Speed
    [Header("Speed")]
    public float maxSpeed;
    float currentSpeed;
    public AudioSource engineWaterBike;

    float delayStart;

    //Score
    [Header("Score")]
    float distance;
    float currentScore;
    bool isStart;
    bool isMove;
    bool canMove;

	GameUIController GameUI;
	
    void Awake()
    {
        Instance = this;

        maxIndex = positionPoints.Length - 1;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Time stays frozen until Open sets timeScale to 1, so no deltaTime-based timer advances
        // before a level is opened.
        Time.timeScale = 0;
    }

    void Start()
    {
		GameUI = GameUIController.Instance;
		
        // A start delay is set only when a start clip exists, and TimerToStart raises canMove only
        // while it counts that delay down from a positive value.
        if (startEngine != null)
            delayStart = 0.2f;
    }

    void Update()
    {
        TimerToStart();
        UpdateSpeed();
        UpdateCurrentScore();
    }

    void LateUpdate()
    {
        if (isStart && canMove)
        {
            // moveContainer carries the ride forward at currentSpeed units per second, while lane
            // changes move the player object itself.
            moveContainer.transform.Translate(Vector3.forward * currentSpeed * Time.deltaTime);

            Turning();
        }
    }

    public void StartEngine()
    {
        if (!isStart)
        {
            isStart = true;

            if (startEngine != null)
            {
                LuxAudioPlayer.Instance.PlaySound(startEngine);
                keyState.sprite2D = startMotor;
            }
        }
    }

    void TimerToStart()
    {
        if (isStart && delayStart > 0)
        {
            delayStart -= Time.deltaTime;

            if (delayStart <= 0)
            {
                canMove = true;
            }
        }
    }

    void UpdateCurrentScore()
    {
        // The score grows by a quarter of the distance travelled: at speed 40 for 1 s, 40 * 0.01 *
        // 25 gives 10 points.
        distance = Mathf.Abs((currentSpeed * Time.deltaTime) * 0.01f);
        currentScore += distance * 25;

        BestScore.Instance.UpdateCurrentScore((int)currentScore);
    }

    void UpdateSpeed()
    {
        if (canMove)
        {
            // The needle gets speed times 5, so a speed of 26.4 gives an angle of 132 - 132 = 0.
            GameUI.UpdateSpeedometer(currentSpeed * 5);
            // Engine pitch rises by 0.05 per unit of speed, so a speed of 20 gives pitch 2.
            if (engineWaterBike != null)
                engineWaterBike.pitch = 1 + currentSpeed * 0.05f;
        }

        if (isMove)
        {
            if (currentSpeed < maxSpeed)
            {
                // Speed rises and falls at 50 units per second, and any overshoot above maxSpeed
                // is snapped back on the next frame.
                currentSpeed += Time.deltaTime * 50;
            }
            else
            {
                currentSpeed = maxSpeed;
            }
        }
        else
        {
            if (currentSpeed > 0)
            {
                currentSpeed = Mathf.Clamp(currentSpeed - Time.deltaTime * 50, 0, maxSpeed);
            }
            else
            {
                currentSpeed = 0;
            }
        }
    }

    /// <summary>
    /// Throttle toggles only after the start delay has passed, and the transmission sprite shows
    /// the new state.
    /// </summary>
    public void ChangeSpeedMovement()
    {
        if (canMove)
        {
            isMove = !isMove;

            if (isMove)
            {
                TransmissionState.sprite2D = moveOn;
            }
            else
            {
                TransmissionState.sprite2D = moveOff;
            }
        }

    }

    public void SelectTurnLeft()
    {
        // A lane change needs throttle on and the start delay passed, and it is refused while an
        // earlier change is still running.
        if (!isMove)
            return;

        if (canMove)
        {
            if (!isTurning)
            {
                if(currentIndex != 0)
                {
                    currentIndex -= 1;
                    target = positionPoints[currentIndex];

                    isTurning = true;
                    // The starting distance is recorded so that Turning can tell when half of it
                    // has been covered.
                    fullDistanceTurn = Vector3.Distance(player.transform.position, target.position);
                    halfDistanceTurn = fullDistanceTurn / 2;
                    // A left turn tilts toward positive Z and a right turn toward negative Z, at
                    // seven times turnSpeed degrees per second.
                    stepTurnRotation = turnSpeed * 7;
                }
            }
        }
    }

    public void SelectTurnRight()
    {
        if (!isMove)
            return;

        if (canMove)
        {
            if (!isTurning)
            {
                if(currentIndex != maxIndex)
                {
                    currentIndex += 1;
                    target = positionPoints[currentIndex];

                    isTurning = true;
                    fullDistanceTurn = Vector3.Distance(player.transform.position, target.position);
                    halfDistanceTurn = fullDistanceTurn / 2;
                    stepTurnRotation = -turnSpeed * 7;
                }
            }
        }
    }

    void Turning()
    {
        if (isTurning)
        {
            // The player moves at turnSpeed units per second straight toward the target lane point
            // and ends exactly on it.
            player.transform.position = Vector3.MoveTowards(player.transform.position, target.position, turnSpeed * Time.deltaTime);

            if (player.transform.position == target.position)
                isTurning = false;

            currentDistance = Vector3.Distance(player.transform.position, target.position);

            // During the first half of the distance the vehicle tilts further, and during the
            // second half it tilts back: with full 4 and current 3, the covered distance is 1,
            // which is less than half (2), so the tilt keeps growing.
            if (fullDistanceTurn - currentDistance < halfDistanceTurn)
            {
                activeGameItem.transform.rotation = Quaternion.Euler(0, 0, activeGameItem.transform.rotation.eulerAngles.z + (stepTurnRotation * Time.deltaTime));
            }
            else
            {
                activeGameItem.transform.rotation = Quaternion.Euler(0, 0, activeGameItem.transform.rotation.eulerAngles.z - (stepTurnRotation * Time.deltaTime));
            }
        }
        else
        {
            // Outside a turn the tilt resets to level at once.
            activeGameItem.transform.rotation = Quaternion.identity;
        }
    }

    public void Open(int levelIndex)
    {
        itemIndex = levelIndex;

        activeGameItem = rudders[levelIndex];
        gameItems[levelIndex].SetActive(true);
        LuxAudioPlayer.Instance.PlayLoopSound(seaSound);

        Time.timeScale = 1;

        // The fields are multiplied in place, so each Open call scales them again. At level 2
        // maxSpeed grows by about 1.571x, and turnSpeed uses integer division, 2/2 + 1 = 2x, while
        // level 1 gives 1x.
        maxSpeed *= 1 + (levelIndex / 3.5f);
        turnSpeed *= (levelIndex / 2) + 1;

		// Levels 0 and 1 run without the engine sound source and hide the speedometer's parent
		// object.
		if (levelIndex >= 0 && levelIndex <= 1) {
            engineWaterBike.enabled = false;
			GameUIController.Instance.speedometerSprite.gameObject.transform.parent.gameObject.SetActive(false);
		}

        // StartEngine runs after timeScale is restored, so the start delay can count down.
        StartEngine();
    }

    public void GameOver()
    {
        // The score is added to currency and passed to the records before the game-over screen
        // appears; then sounds are muted and time is frozen.
        RewardedVideoController.Instance.AddCurrency((int)currentScore);
        BestScore.Instance.SaveRecords((int)currentScore);

        MakeSelect.Instance.ShowGameOver();
        LuxAudioPlayer.Instance.MuteSounds(true);
        isStart = false;
        Time.timeScale = 0;
    }
}
