using Svelto.Tasks;

/// <summary>
/// The animation sequence of one ship's action, built while the action is worked out and played
/// once it is: the phases start of turn, start of attack, start of defence, the action itself,
/// end of attack, end of defence and after the action, each a serial list of tasks that runs
/// when the phase before it has finished. GetSeqAll is the whole sequence, which Combat2 hands
/// to the task runner; its onComplete runs after the last phase.
/// </summary>
public class ActionSeqData
{
	public ShipCombat activeShip;

	private SerialTaskCollection seqStartTurn = new SerialTaskCollection();
	private SerialTaskCollection seqStartAttack = new SerialTaskCollection();
	private SerialTaskCollection seqStartDefend = new SerialTaskCollection();
	private SerialTaskCollection seqAction = new SerialTaskCollection();
	private SerialTaskCollection seqEndAttack = new SerialTaskCollection();
	private SerialTaskCollection seqEndDefend = new SerialTaskCollection();
	private SerialTaskCollection seqPostAction = new SerialTaskCollection();
	private SerialTaskCollection seqAll = new SerialTaskCollection();

	public ActionSeqData()
	{
		// The phases are in the whole sequence from the start, so tasks added to a phase later
		// still play in phase order; registeredTasks of the whole counts the phases' tasks.
		seqAll.Add(seqStartTurn);
		seqAll.Add(seqStartAttack);
		seqAll.Add(seqStartDefend);
		seqAll.Add(seqAction);
		seqAll.Add(seqEndAttack);
		seqAll.Add(seqEndDefend);
		seqAll.Add(seqPostAction);
	}

	public SerialTaskCollection GetSeqStartTurn()
	{
		return seqStartTurn;
	}

	public SerialTaskCollection GetSeqStartAttack()
	{
		return seqStartAttack;
	}

	public SerialTaskCollection GetSeqStartDefend()
	{
		return seqStartDefend;
	}

	public SerialTaskCollection GetSeqAction()
	{
		return seqAction;
	}

	public SerialTaskCollection GetSeqEndAttack()
	{
		return seqEndAttack;
	}

	public SerialTaskCollection GetSeqEndDefend()
	{
		return seqEndDefend;
	}

	public SerialTaskCollection GetSeqPostAction()
	{
		return seqPostAction;
	}

	public SerialTaskCollection GetSeqAll()
	{
		return seqAll;
	}
}
