using UnityEngine;
using InteractionSystem.Actions;
using CinemaDirector;

//Base calss for Copper Petal actions. Only assigns driver variable
public abstract class ActionCopperPetalBase : Action 
{
	/// <summary>
	/// Found by type in PreAction and stays null when the scene has no CopperPetalDriver.
	/// </summary>
	protected CopperPetalDriver driver;

	protected override void PreAction()
	{
		driver = FindObjectOfType<CopperPetalDriver>();
	}
}


//Changes direction of acceleration for Copper Petal. Can instant change, smooth over time or target only one direction
public class ActionCopperPetalChangeDir : ActionCopperPetalBase
{
	/// <summary>
	/// Each action declares its own ChangeType, so these enums are separate types even though their
	/// values match.
	/// </summary>
	public enum ChangeType {Gradually, Immediate}; //instant change or smooth over time
	public ChangeType changeType;
	public enum TargetDir {Both, x, y}; //set direction for one or both axis
	public TargetDir targetDir;
	[Range(-1f,1f)]
	public float xDir;
	[Range(-1f,1f)]
	public float yDir;
	[Range(0f,10f), Tooltip("0 - Will use current acceleration")]
	public float xDirSpeed;
	[Range(0f,10f), Tooltip("0 - Will use current acceleration")]
	public float yDirSpeed;

    /// <summary>
    /// x and y are sent independently. With Both, each axis uses its own value and speed.
    /// </summary>
    protected override void DoActionImpl(InteractionContext context = null)
    {
		//Check toggle edit
		bool isInstant = changeType == ChangeType.Immediate ? true : false;

		//check driver, exit action
		if (driver == null)
		{
			// A missing driver only logs, and the action ends without changing anything.
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		//calculate based on toggles
		if(targetDir == TargetDir.Both || targetDir == TargetDir.x)
        {
			driver.SetPropellorDirX(xDir, isInstant, xDirSpeed);
		}

		if(targetDir == TargetDir.Both || targetDir == TargetDir.y)
        {
			driver.SetPropellorDirY(yDir, isInstant, yDirSpeed);
		}
	}

	//expose finish to driver
	public override bool IsFinished
	{
		// Completion is whatever the driver reports, so a gradual change keeps the action running
		// until the driver sets this flag.
		get { return driver.HasFinishedDirection; }
	}
}


//Changes heat in a Copper Petal engine. Can overheat a engine with fixed heat
public class ActionCopperPetalChangeEngineState : ActionCopperPetalBase
{
	[Tooltip("0 - stable   1 - overheated")]
	public float condition;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		//check driver, exit action
		if (driver == null)
		{
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		// There is no IsFinished override here, so completion is left to the base Action.
		driver.SetEngineCondition(condition);
	}
}


//Changes fuel set of Copper Petal. Can add balloons or change balloon exolosion. 
public class ActionCopperPetalChangeFuel : ActionCopperPetalBase
{
	public CopperPetalDriver.Fuel newFuel;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		//check driver, exit action
		if (driver == null)
		{
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		driver.SetFuelType(newFuel);
	}
}


//Changes balloon inflation state in Copper Petal. Can change one balloon or whole bunch, instantly or over time
public class ActionCopperPetalChangeInflation : ActionCopperPetalBase
{
	public enum ChangeType {Gradually, Immediate}; //instant change or smooth over time
	public ChangeType changeType;
	public enum TargetBalloon {Both, Left, Right}; //set inflation for one or both balloons
	public TargetBalloon targetBalloon;
	[Range(0f,1f)]
	public float leftInflation;
	[Range(0f,1f)]
	public float rightInflation;
	[Range(0f,1f), Tooltip("0 - Will use current acceleration")]
	public float leftInflationSpeed;
	[Range(0f,1f), Tooltip("0 - Will use current acceleration")]
	public float rightInflationSpeed;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		//Check toggle edit
		bool isInstant = changeType == ChangeType.Immediate ? true : false;

		//check driver, exit action
		if (driver == null)
		{
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		//calculate based on toggles
		if(targetBalloon == TargetBalloon.Both || targetBalloon == TargetBalloon.Left)
        {
			// Left and right are sent independently. With Both, each side uses its own inflation
			// and speed.
			driver.SetLeftBalloonInflation(leftInflation, isInstant, leftInflationSpeed);
		}

		if(targetBalloon == TargetBalloon.Both || targetBalloon == TargetBalloon.Right)
        {
			driver.SetRightBalloonInflation(rightInflation, isInstant, rightInflationSpeed);
		}
	}

	//expose finish to driver
	public override bool IsFinished
	{
		// Reports the driver's flag, so a gradual inflation holds the action until the driver is
		// done.
		get { return driver.HasFinishedInflation; }
	}
}


//Changes speed of propellers in Copper Petal. Can be changed instantly or over time
public class ActionCopperPetalChangeSpeed : ActionCopperPetalBase
{
	public enum ChangeType {Gradually, Immediate}; //instant change or smooth over time
	public ChangeType changeType;
	public float speed;
	[Range(0f,1f), Tooltip("0 - Will use current acceleration")]
	public float acceleration;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		//check driver, exit action
		if (driver == null)
		{
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		//check toggle edit
		bool isInstant = (changeType == ChangeType.Immediate) ? true : false;

		// speed goes to the driver unclamped; only acceleration has a 0 to 1 range.
		driver.SetPropellerSpeedPer(speed, isInstant, acceleration);

	}

	//expose finish to driver
	public override bool IsFinished
	{
		get { return driver.HasFinishedPropAcc; }
	}
}


//Changes weight of Copper Petal. Can either add weight or change drop speed. Can be instant or over time
public class ActionCopperPetalChangeWeight : ActionCopperPetalBase
{
	public enum ChangeType {Gradually, Immediate}; //instant change or smooth over time
	public ChangeType changeType;
	public float additionalWeight;
	[Range(0f,100f), Tooltip("0 - Will use current speed")]
	public float weightLossSpeed;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		//Check toggle edit
		bool isInstant = changeType == ChangeType.Immediate ? true : false;

		//check driver, exit action
		if (driver == null)
		{
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		//calculate
		driver.SetAdditionalWeight(additionalWeight, isInstant, weightLossSpeed);
	}

	//expose finish to driver
	public override bool IsFinished
	{
		get { return driver.HasFinishedWeightDrop; }
	}
}


//trigger stunts for Copper Petal. Stunts either accelerate or slowdown copper petal
public class ActionCopperPetalDoStunt : ActionCopperPetalBase
{
	public enum Stunt {BarrelRoll, WarpSpeed};
	public Stunt stunt;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		// Stunts have no IsFinished override here, so completion is left to the base Action.
		switch (stunt)
        {

			case Stunt.BarrelRoll:
			{
				driver.DoBarrelRoll();
				break;
			}

			case Stunt.WarpSpeed:
			{
				driver.DoWarpSpeed();
				break;
			}
		}
		
	}
}


//toggles finish line in Copper Petal. Expecting this action to be triggered by copper petals track, still allowing triggering atm whenever you want
public class ActionCopperPetalToggleFinishLine : ActionCopperPetalBase
{
	public bool setValue;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		//check driver, exit action
		if (driver == null)
		{
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		
		// false turns the finish line off and true turns it on. The call is made on every run,
		// whatever the current state.
		if (!setValue)
		{
			driver.TurnOffFinishLine();
		}
		else
		{
			driver.TurnOnFInishLine();
		}
	}

}


//toggles copper petal track. When turned off copper petal is idle
public class ActionCopperPetalToggleRaceTrack : ActionCopperPetalBase
{
	public bool setValue;

    protected override void DoActionImpl(InteractionContext context = null)
    {
		//check driver, exit action
		if (driver == null)
		{
			Debug.Log("Couldn't find copper petal driver");
			return;
		}

		// Sent on every run, whatever the track's current state.
		if (!setValue)
		{
			driver.TurnOffRaceTrack();
		}
		else
		{
			driver.TurnOnRaceTrack();
		}
	}

}


//Base class for Crane Claw actions. Only holds driver variable
public abstract class ActionCraneClawBase : Action {

	/// <summary>
	/// Nothing here looks the driver up, unlike ActionCopperPetalBase, so it has to be set from
	/// outside.
	/// </summary>
	public CraneClawDriver driver;

}
