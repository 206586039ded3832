/*
 * Moves a walker object along a simulable track and keeps the camera, elevation profile and slider
 * in step with it. Setup builds the profile UI and caches the camera and coordinate system.
 * SetTrack loads a track and resets progress, and the first Play runs FirstPlay, which creates the
 * walker and waits for camera alignment before unpausing. Each frame, UpdateModule moves the
 * walker by elapsed time or to the slider position and refreshes the readouts, until Stop resets
 * it. All of this shares animationFrac, the progress along the track from 0 at the start to 1 at
 * the end, gated by the paused, firstPlay, isPlaying and cameraMoving flags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class SimulationModule : MonoBehaviour, IModule
{
    private float speedFactor = 1f;
    public float baseSpeed = 140f;

    private bool paused = true;
    private bool firstPlay = true;
    public bool isPlaying;

    public Transform walker;
    /// <summary>
    /// Invisible point placed ahead of the walker on the track. The camera follows it, and its
    /// offset from the walker sets the viewing direction.
    /// </summary>
    private Transform walker_camera;
	
	private ICoordinatesSystem coordSystem;
	private Text txt_speed;
    private CameraManager cam;
    private TrackUtils mTrackUse;
    public SliderScript sliderScript;
    public ProfilElevationScript mProfil;

    private float animationFrac;
    /// <summary>
    /// True while FirstPlay waits for camera alignment. UpdateModule does nothing during that time.
    /// </summary>
    private bool cameraMoving;

    private DataNode mCurrentData;

    /// <summary>
    /// Track units per second. Setup sets baseSpeed to 80 times the coordinate scale, and covered
    /// meters are divided by that scale, so factor 1 covers 80 m of track per second and factor 4
    /// covers 320 m.
    /// </summary>
    private float speedInMeterPerSecond { get => baseSpeed * speedFactor; }

    /// <summary>
    /// Camera pose recorded in FirstPlay. Stop returns the camera to it, and slider scrubbing holds
    /// the camera there.
    /// </summary>
    private Vector3 savePos;
    private Quaternion saveRot;

    private Vector3 lSavePosition;
    private float viewDistance;
    private float lookAtDistance;

    public void UnsetTrack(DataNode pNode)
    {
        // Acts only for the loaded track. Stop's own guards may skip the reset, but the mode
        // change and deactivation still apply.
        if(mCurrentData == pNode)
        {
            Stop();
            mCurrentData.MapObject.SetMode(0);
            Deactivate();
        }
    }

    public void SetTrack(DataNode data)
    {
        // Nodes whose map object is not a simulable Track are ignored, and the current track is
        // kept.
        if(!(data.MapObject is Track) || !(data.MapObject as Track).Simulable)
        {
            return;
        }
        mCurrentData = data;
        firstPlay = true;
        paused = true;
        animationFrac = 0;
        mTrackUse = new TrackUtils((data.MapObject as Track).Points);
        mProfil.SetProfile(mTrackUse.track);
        mProfil.Show();
        mCurrentData.MapObject.SetMode(1);
        Activate();
        // SetSpeedFactor writes to the speed label, so Setup must have run before a track is set.
        SetSpeedFactor(1f);
        UpdateLanguage();
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        paused = true;
        return;
    }

    public void Deactivate()
    {
        mProfil.Hide();
        gameObject.SetActive(false);
    }

    public float GetCoveredDistanceInKilometers()
    {
        return GetCoveredDistanceInMeters() * 0.001f;
    }

    public float GetCoveredDistanceInMeters()
    {
        // Example: progress 0.5 on a track 2000 units long at scale 2 gives 500 m.
        return animationFrac * mTrackUse.TotalLength / coordSystem.Scale;
    }

    public float GetTargetAltitudeInMeters()
    {
        return mProfil.GetAltitude(mTrackUse.GetSeg(animationFrac));
    }

    public void SetProgression(float progression)
    {
        // Clamped to [0,1], so 1.3 becomes 1 and -0.2 becomes 0.
        progression = Mathf.Min(Mathf.Max(progression, 0f), 1f);
        animationFrac = progression;
        return;
    }

    public void Play()
    {
	    // Presses are ignored while the camera is still moving.
	    if(!cam.alignmentCompleted)
	    {
		    return;
	    }
        mCurrentData.MapObject.SetMode(2);
        // Resume path: only FirstPlay sets isPlaying to true, so after a pause this unpauses and
        // returns the camera to following.
        if (isPlaying)
        {
            paused = false;
            sliderScript.showSlider();
            mProfil.simuButtons.simuPlaying();
            cam.SetCamMode(CamMode.FollowTarget, walker_camera);
            isPlaying = true;
        }
        if (firstPlay)
        {
            StartCoroutine(FirstPlay());
        }
    }
    
    private IEnumerator FirstPlay()
    {
        cameraMoving = true;
        CreateWalker();
        // A forced move places the walker at the current progress even while paused and skips the
        // end-of-track check.
        MoveWalker(true);
        SetSpeedFactor(speedFactor);

        cam.AlignWithTrackBegining(walker_camera);
        savePos = cam.GetPos();
        saveRot = cam.GetRot();
        firstPlay = false;
        StatisticModule statModule;
        if (BaseApplication.GetModule(out statModule))
        {
            statModule.RegisterSimulation(mCurrentData.Url);
        }
        // Waits at least one frame before polling alignment, then checks once per frame.
        yield return null;
        while(!cam.alignmentCompleted)
        {
            yield return null;
        }

        paused = false;
        sliderScript.showSlider();
        mProfil.simuButtons.simuPlaying();
        cam.SetCamMode(CamMode.FollowTarget, walker_camera);
        isPlaying = true;
        cameraMoving = false;
    }

    public void Stop()
    {
        // Does nothing without a walker, when not playing, or while the camera is moving.
        if(walker == null || !isPlaying || !cam.alignmentCompleted)
        {
            return;
        }
        isPlaying = false;
        mCurrentData.MapObject.SetMode(1);
        animationFrac = 0;
        walker.position = mTrackUse.track[0];
        walker_camera.position = mTrackUse.track[0];
        paused = true;

        mProfil.simuButtons.simuStopped();
        mProfil.sliderScript.hideSlider();

        cam.GoTo(savePos, saveRot, false, CamMode.Basic);
        cam.RectView = cam.BaseRect;

        // With firstPlay set and the walker destroyed, the next Play runs FirstPlay again and
        // creates a new walker.
        firstPlay = true;
        if (walker != null && walker.gameObject != null)
        {
            Destroy(walker.gameObject);
        }
        return;
    }

    public void Pause()
    {
	    if(!cam.alignmentCompleted)
	    {
		    return;
	    }
        paused = true;
        mProfil.simuButtons.simuPaused();
        // While paused, the camera orbits with no target.
        cam.SetCamMode(CamMode.RotateAround, null);
    }

    private void Update()
    {
        UpdateModule();
    }

    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
		// The profile UI is placed 500 px from the left with a height of 260, then scaled by
		// screen width against 1920 px, e.g. 0.5 on a 960 px wide screen.
		var aratio = Screen.width/1920f;
		var go = Instantiate(Resources.Load<GameObject>("ProfilElevation"));
        go.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
        go.GetComponent<RectTransform>().offsetMin = new Vector2(500, 0);
        go.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 260);
        go.GetComponent<RectTransform>().localScale = Vector3.one * aratio;

        mProfil = go.GetComponent<ProfilElevationScript>();
        cam = BaseApplication.GetInstance().CameraMgr;
        mProfil.Setup();
        sliderScript = mProfil.sliderScript;
        coordSystem = BaseApplication.GetInstance().CoordSystem;
        walker_camera = new GameObject("walker").transform;
		baseSpeed = 80f * coordSystem.Scale;
        animationFrac = 0 * coordSystem.Scale;
		
		txt_speed = mProfil.SpeedButton.GetComponentInChildren<Text>();
        mProfil.SpeedButton.onClick.AddListener(() =>{SpeedButtonClick();});
        yield return null;
    }

    private void CreateWalker()
    {
        string prefabName = "Arrow3D";
        if (mCurrentData != null && mCurrentData.Behaviour.MainStyle != null && mCurrentData.Behaviour.MainStyle.InfoExistAndNotNullOrEmpty(TrackStyle.simulationObject))
        {
            prefabName = mCurrentData.Behaviour.MainStyle.GetString(TrackStyle.simulationObject);
        }

        walker = Instantiate(Resources.Load<GameObject>(prefabName)).transform;
        walker.localScale = Vector3.one * 1f;
        walker.SetParent(transform);
        walker.SetAsFirstSibling();
    }

    public void SpeedButtonClick()
    {
        if (txt_speed == null)
        {
            Debug.LogError("txtSpeed n'est pas initialisé!");
        }

        // Doubles the factor. SetSpeedFactor wraps anything above 16 back to 1, so clicks cycle 1,
        // 2, 4, 8, 16, 1.
        SetSpeedFactor(speedFactor * 2);
    }

    public bool SetMode(int pMode)
    {
        // Mode 0 activates and mode 1 deactivates. Other values do nothing, and true is returned
        // in every case.
        switch(pMode)
        {
            case 0:
                Activate();
                break;

            case 1:
                Deactivate();
                break;
        }
        return true;
    }

    public void UpdateModule()
    {
        // Nothing runs before a track is set or while FirstPlay is aligning the camera.
        if(mCurrentData == null || cameraMoving)
        {
            return;
        }
		// The profile is shown only while the menu's current URL is this track's URL.
		mProfil.gameObject.SetActive(BaseApplication.GetInstance().MenuMgr.CurrentUrl == mCurrentData.Url);
        // A negative touch value means there is no slider input, so the walker advances by time. A
        // value of 0 or more becomes the progress directly, and the walker follows the slider.
        var progress = sliderScript.getTouchValue();
        if(isPlaying && cam.alignmentCompleted && walker != null)
        {
            if(progress >= 0f)
            {
                animationFrac = progress;
                cam.SetCamMode(CamMode.FollowTarget, walker_camera);
            }
            else if(paused && !firstPlay && cam.alignmentCompleted)
            {
                cam.SetCamMode(CamMode.RotateAround, walker_camera);
            }
        }

        if(walker != null)
        {
            if(progress < 0f)
            {
                MoveWalker();
            }
            else
            {
                MoveWalker_Selection();
            }
        }

        // Readouts are refreshed every frame, even while paused.
        sliderScript.setAltitude((int)GetTargetAltitudeInMeters());
        sliderScript.setDistance(GetCoveredDistanceInKilometers());
        sliderScript.setValue(animationFrac);

        UpdateWalkerScale();
        return;
    }

    void SetSpeedFactor(float speed)
    {
        speedFactor = speed;
        if (speedFactor > 16)
        {
            speedFactor = 1;
        }
        txt_speed.text = "x " + speedFactor;
        cam.SetFollowSpeed((int)speedFactor);

		var scale = BaseApplication.GetInstance().CoordSystem.Scale;
		// Default look-ahead for factors with no case. Only 1, 2, 4, 8 and 16 set viewDistance and
		// smoothing; other values keep the previous settings. At scale 1 and factor 4, the camera
		// sits 500 units behind the walker and looks 30 units ahead.
		lookAtDistance = 10 * scale;
        switch ((int)speedFactor)
        {
            case 1:
                viewDistance = 300 * scale;
				lookAtDistance = 15 * scale;
                cam.smoothFactor = 0.5f;
                break;
            case 2:
                viewDistance = 400 * scale;
				lookAtDistance = 20 * scale;
                cam.smoothFactor = 0.55f;
                break;
            case 4:
                viewDistance = 500 * scale;
				lookAtDistance = 30 * scale;
                cam.smoothFactor = 0.6f;
                break;
            case 8:
                viewDistance = 800 * scale;
				lookAtDistance = 60 * scale;
                cam.smoothFactor = 0.75f;
                break;
            case 16:
                viewDistance = 1400 * scale;
				lookAtDistance = 120 * scale;
                cam.smoothFactor = 1.1f;
                break;
        }
    }

	private void SetWalkerSpeed()
    {
        if (walker.GetComponentInChildren<Animator>() != null)
        {
            walker.GetComponentInChildren<Animator>().speed = (int)speedFactor;
        }
	}

	private void MoveWalker(bool force = false)
    {
		if(walker == null)
		{
			return;
		}
		Vector3 wForward;
        // The time-driven step runs when playing or when forced. Otherwise the walker and camera
        // target are only pinned to the current progress.
        if((!paused || force))
		{
			walker.position = mTrackUse.GetPosOnTrack(animationFrac, out wForward);
			var savedRot = walker.rotation;
			walker.LookAt(walker.position + wForward);
            // Turns the walker 30% of the way toward the track direction each frame, which smooths
            // sharp bends.
            walker.rotation = Quaternion.Lerp(savedRot, walker.rotation, 0.3f);
            // Progress the walker would reach after 240 more frames at this frame's step. The
            // track point there sets the direction the camera looks along.
            var delayedProgress = animationFrac + speedInMeterPerSecond * 240f * (1f/mTrackUse.TotalLength) * Time.smoothDeltaTime;
            walker_camera.position = mTrackUse.GetPosOnTrack(delayedProgress, out wForward);

            if (lSavePosition == Vector3.zero)
            {
                lSavePosition = walker.position;
            }

            var viewVector = walker_camera.position - walker.position;
            // The camera sits viewDistance behind the walker along that direction and is raised by
            // tan(32°) times viewDistance, so it looks down about 32°. A viewDistance of 300 gives
            // about 187 units of height.
            var camTarget = walker.position - viewVector.normalized * viewDistance;
            var yOffset = Mathf.Tan(32 * Mathf.PI / 180f) * viewDistance;

            camTarget.y += yOffset;

            cam.follow_LookPosition = walker.position + viewVector.normalized * lookAtDistance;
            cam.follow_Position = camTarget;

            // Each frame adds speed over track length times frame time. Example: 140 units/s on a
            // 14000-unit track advances progress by 0.01 per second.
            animationFrac += speedInMeterPerSecond * (1f/mTrackUse.TotalLength) * Time.smoothDeltaTime;
            lSavePosition = walker_camera.position;
        }
        else
        {
			walker.position = mTrackUse.GetPosOnTrack(animationFrac, out wForward);
            walker_camera.position = walker.position;
            cam.follow_LookPosition = walker.position;
        }

        // Stops only once progress passes 1 by more than two frames' worth of steps, so the last
        // frames stay at the end. Forced calls never stop.
        if((animationFrac > (1f + speedInMeterPerSecond*(1f/mTrackUse.TotalLength) * Time.smoothDeltaTime*2)) && !force)
		{
			Stop();
		}
	}

    private void MoveWalker_Selection()
    {
	    Vector3 wForward;
        if(!paused)
        {
            walker.position = mTrackUse.GetPosOnTrack(animationFrac, out wForward);
            var savedRot = walker.rotation;
            walker.LookAt(walker.position + wForward);
            // Scrubbing turns the walker more gently, 10% per frame. Progress is not advanced here
            // because UpdateModule sets it from the slider.
            walker.rotation = Quaternion.Lerp(savedRot, walker.rotation, 0.1f);
            var delayedProgress = animationFrac + speedInMeterPerSecond * 240f * (1f/mTrackUse.TotalLength) * Time.smoothDeltaTime;
            walker_camera.position = mTrackUse.GetPosOnTrack(delayedProgress, out wForward);

            if (lSavePosition == Vector3.zero)
            {
                lSavePosition = walker.position;
            }

            var viewVector = walker_camera.position - walker.position;
            var camTarget = walker.position - viewVector.normalized * viewDistance;
            var yOffset = Mathf.Tan(32 * Mathf.PI / 180f) * viewDistance;

            camTarget.y += yOffset;

            cam.follow_LookPosition = walker.position + viewVector.normalized * lookAtDistance;
            // The camera position is held at the pose saved in FirstPlay while it keeps looking
            // ahead of the walker. The smoothFactor of 1 replaces the speed-based value until
            // SetSpeedFactor runs again.
            cam.follow_Position = savePos; 

            lSavePosition = walker_camera.position;

            cam.smoothFactor = 1f;
        }
        else if(isPlaying)
        {
            // Paused during play: the walker and camera target are pinned to the current progress.
            walker.position = mTrackUse.GetPosOnTrack(animationFrac, out wForward);
            walker_camera.position = walker.position;
            cam.follow_LookPosition = walker.position;
        }

        if (animationFrac > (1f + speedInMeterPerSecond * (1f / mTrackUse.TotalLength) * Time.smoothDeltaTime * 2))
        {
            Stop();
        }
    }

    private void UpdateWalkerScale()
    {
	    if(walker != null)
		{
			// The walker grows with camera distance: 75 units away gives 10x, and anything under
			// 7.5 units stays at 1.
			walker.localScale = Vector3.one * Mathf.Max(1f, Vector3.Distance(walker.position, cam.transform.position)/7.5f);
		}
    }

    public void UpdateLanguage()
    {
        mProfil.UpdateLanguage();
    }
}
