// Stand-in for the GUI kit (not the kit itself): panels, buttons, toggles, radio buttons, sliders,
// texts and the pointer manager, with the members the game scripts and the start call.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIPanelManager
{
	public enum SHOW_MODE { BringInForward, DismissForward }
}

public class AnimParams
{
	public Vector3 vec;
}

public class EZTransition
{
	public AnimParams[] animParams = { new AnimParams() };
}

public class EZTransitionList
{
	public EZTransition[] list = { new EZTransition(), new EZTransition() };
}

/// <summary>A panel that is brought in or dismissed; it remembers which.</summary>
public class UIBistateInteractivePanel : MonoBehaviour
{
	public EZTransitionList Transitions = new EZTransitionList();
	public bool isShowing;

	public void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		isShowing = mode == UIPanelManager.SHOW_MODE.BringInForward;
	}

	public void Hide()
	{
		isShowing = false;
	}
}

public class SpriteText : MonoBehaviour
{
	public string Text = "";
}

/// <summary>A control calls its handler's method by name when pressed, unless it is disabled.</summary>
public class UIControl : MonoBehaviour
{
	public bool controlIsEnabled = true;
	public MonoBehaviour handler;
	public string handlerMethod;

	/// <summary>What a user's press does.</summary>
	public void Press()
	{
		if (!controlIsEnabled)
			return;
		Pressed();
		CallHandler();
	}

	protected virtual void Pressed() { }

	protected void CallHandler()
	{
		if (handler == null || handlerMethod == null)
			return;
		MethodInfo method = handler.GetType().GetMethod(handlerMethod,
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null);
		try
		{
			method.Invoke(handler, null);
		}
		catch (TargetInvocationException e)
		{
			Debug.Log("Exception in " + handlerMethod + ": " + e.InnerException);
		}
	}
}

public class UIButton : UIControl
{
	public string Text = "";
}

public class UIStateToggleBtn : UIControl
{
	public int StateNum;
	public int stateCount = 2;
	public bool hidden;

	public void SetToggleState(int state)
	{
		StateNum = state;
	}

	public void Hide(bool hide)
	{
		hidden = hide;
	}

	protected override void Pressed()
	{
		StateNum = (StateNum + 1) % stateCount;
	}
}

public class UIRadioBtn : UIControl
{
	/// <summary>The radio buttons of one group, this one among them.</summary>
	public List<UIRadioBtn> group = new List<UIRadioBtn>();
	private bool value;

	public bool Value
	{
		get { return value; }
		set
		{
			if (value)
				foreach (UIRadioBtn other in group)
					other.value = false;
			this.value = value;
		}
	}

	protected override void Pressed()
	{
		Value = true;
	}
}

public class UISlider : UIControl
{
	public float Value;

	public void Slide(float value)
	{
		if (!controlIsEnabled)
			return;
		Value = value;
		CallHandler();
	}
}

public struct POINTER_INFO
{
	public int id;
}

/// <summary>Hands every touch on the screen to the listeners, once a frame.</summary>
public class UIManager : MonoBehaviour
{
	public delegate void PointerListener(POINTER_INFO ptr);

	public static UIManager instance;
	private readonly List<PointerListener> listeners = new List<PointerListener>();

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		foreach (Touch touch in Input.touches)
			foreach (PointerListener listener in listeners.ToArray())
				listener(new POINTER_INFO { id = touch.fingerId });
	}

	public void AddMouseTouchPtrListener(PointerListener listener)
	{
		listeners.Add(listener);
	}

	/// <summary>The stand-in's controls are pressed by name, never by a touch on the screen.</summary>
	public bool DidPointerHitUI(int id)
	{
		return false;
	}
}
