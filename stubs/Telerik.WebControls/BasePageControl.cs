// Stand-in for SSWeb.Library.HelperClasses.BasePageControl, the base class of the first commit's
// SSWeb/src/Telerik/WebControls/Telerik.WebControls.RadMenuItem.cs. That library is not in the
// first commit. The class sits here, in the Telerik.WebControls stand-in, because RadMenuItem is
// built into this assembly (EvbeDex.Web uses it too) and SSWeb references this assembly: kept in SSWeb it would
// make a circular reference.
using System;
using System.Web.UI;

namespace SSWeb.Library.HelperClasses
{
	/// <summary>
	/// A control with WebControl-like expando Attributes (kept in view state; markup attributes
	/// that name no property land there) and a virtual Text.
	/// </summary>
	public class BasePageControl : Control, IAttributeAccessor
	{
		private StateBag attributeState;
		private AttributeCollection attributes;

		public AttributeCollection Attributes
		{
			get
			{
				if (attributes == null)
				{
					attributeState = new StateBag(true);
					if (IsTrackingViewState)
						((IStateManager)attributeState).TrackViewState();
					attributes = new AttributeCollection(attributeState);
				}
				return attributes;
			}
		}

		public virtual string Text
		{
			get { return (string)ViewState["Text"]; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>True once the control tracks view state, i.e. it was added after the markup was built.</summary>
		internal bool Tracking
		{
			get { return IsTrackingViewState; }
		}

		/// <summary>Marks every attribute changed, so all of them are saved (items made in code).</summary>
		internal void SetAttributesDirty()
		{
			if (attributeState != null)
				attributeState.SetDirty(true);
		}

		protected override void TrackViewState()
		{
			base.TrackViewState();
			if (attributeState != null)
				((IStateManager)attributeState).TrackViewState();
		}

		protected override object SaveViewState()
		{
			object a = attributeState == null ? null : ((IStateManager)attributeState).SaveViewState();
			object b = base.SaveViewState();
			return a == null && b == null ? null : new Pair(b, a);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair p = savedState as Pair;
			if (p == null)
				return;
			base.LoadViewState(p.First);
			if (p.Second != null && Attributes != null)
				((IStateManager)attributeState).LoadViewState(p.Second);
		}

		string IAttributeAccessor.GetAttribute(string key)
		{
			return Attributes[key];
		}

		void IAttributeAccessor.SetAttribute(string key, string value)
		{
			Attributes[key] = value;
		}
	}
}
