/*
 * MDI child window where the user types a formula, gets one input control per variable the parser
 * found, and sees the result recomputed as inputs change. The main button moves between states:
 * from NoFormula or EditFormula it parses and rebuilds the inputs, and from HaveFormula it reopens
 * the text for editing. DynamicInput maps variable names to input controls and is the value source
 * the evaluator reads. Its InputsChanged event drives RefreshFormulaValue. Each window is kept in
 * a static list from construction until Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using alvinor.Controls;

namespace alvinor
{
	class FormulaWnd : Form
	{
		/// <summary>
		/// Registry behind Instances; the constructor adds each window and Dispose removes it.
		/// </summary>
		static List<FormulaWnd> _instances = new List<FormulaWnd>();

		const string NamePrompt = "[formula name]";

		public enum FormulaStatus
		{
			NoFormula,
			HaveFormula,
			EditFormula
		}

		/// <summary>
		/// Starts as NoFormula, the default enum value, so the first button click parses even when
		/// an already parsed formula was passed in.
		/// </summary>
		FormulaStatus status;
		public FormulaStatus Status { get { return status; } }

		Formula formula;
		public Formula Formula { get { return formula; } }
		/// <summary>
		/// Null until a successful parse in btnStart_Click; RefreshFormulaValue shows a waiting
		/// message while it is null.
		/// </summary>
		Formula.EvalDelegate evaluator;

		DynamicInput inputSource = new DynamicInput();

		public FormulaWnd(Formula formula)
		{
			InitializeComponent();
			Icon = Properties.Resources.Formula;

			_instances.Add(this);

			inputSource.InputsChanged += inputSource_InputsChanged;

			// empty formulas have this prompt instead of a name
			SetNameBoxPrompt();

			// The prompt is set before formula is assigned because SetNameBoxNormal reads
			// formula.Name; it is swapped for the real name only when one exists.
			this.formula = formula ?? new Formula();
			this.formula.NameChanged += formula_NameChanged;

			if (!String.IsNullOrEmpty(this.formula.Name))
			{
				// have a non-empty name, so no need for the prompt
				SetNameBoxNormal();
			}

			textFormula.Text = this.formula.FormulaString;
			// With evaluator still null this shows the waiting text, replacing the designer's
			// sample value.
			RefreshFormulaValue();
		}

		public static IEnumerable<FormulaWnd> Instances
		{
			get { return _instances; }
		}

		/// <summary>
		/// Truncates the formula to 10 characters after the name.
		/// </summary>
		public override string ToString()
		{
			return formula.FormatNameAndFormula(10);
		}

		#region button behavior
		/// <summary>
		/// In HaveFormula the click only unlocks the name and formula text and locks the inputs. In
		/// any other state it parses the text, rebuilds the inputs and returns to HaveFormula.
		/// </summary>
		private void btnStart_Click(object sender, EventArgs e)
		{
			if (status == FormulaStatus.HaveFormula)
			{
				linkHelp.Visible = true;
				textName.ReadOnly = false;
				textFormula.ReadOnly = false;
				linkCancelEdit.Visible = true;
				btnStart.Text = "&Save Changes";

				foreach (InputVariableCtrl input in ValueInputs)
				{
					input.Readonly = true;
				}

				status = FormulaStatus.EditFormula;
				// Status is now EditFormula, so this shows the waiting text instead of a value for
				// a formula about to change.
				RefreshFormulaValue();
			}
			else
			{
				try
				{
					// A parse error leaves the formula, status and inputs as they were and opens
					// the help dialog on the typed text.
					formula.Parse(textFormula.Text);
				}
				catch (InvalidInputException)
				{
					ShowFormulaHelp();
					return;
				}

				((FormMain)ParentForm).AddRecentFormula(formula);
				this.Text = formula.NameOrDefault;

				string[] variables = formula.Variables;

				// any existing variables will be kept, and new ones get created
				// variables that exist but are not part of our new formula are discarded
				evaluator = null;
				{
					// first, put all of the existing inputs in a hashtable
					Dictionary<string, InputVariableCtrl> existingInputs = new Dictionary<string, InputVariableCtrl>();
					// Indexed by variable name, so a control whose variable survives the reparse
					// keeps its entered value.
					foreach (InputVariableCtrl input in ValueInputs)
					{
						existingInputs[input.Variable] = input;
					}
					// create new!
					Control[] oldControls = new Control[panelInputs.Controls.Count];
					// The old controls are copied out before Clear so the ones not reused can be
					// disposed afterwards.
					panelInputs.Controls.CopyTo(oldControls, 0);
					panelInputs.Controls.Clear();
					// Reset detaches ValueChanged from every mapped control; without it, a reused
					// control would be subscribed twice by MapInput below.
					inputSource.Reset();
					foreach (String variable in variables)
					{
						InputVariableCtrl existingInput;
						// Example: going from "x + y" to "x * z" reuses the x control, creates one
						// for z, and leaves y out of the panel.
						if (!existingInputs.TryGetValue(variable, out existingInput))
						{
							// we didn't find the input variable we were looking for
							existingInput = new InputVariableCtrl(variable);
							existingInput.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
							existingInput.Width = panelInputs.Width;
							existingInput.GraphRequested += input_GraphRequested;
							existingInput.DragStarted += input_DragStarted;
						}

						panelInputs.Controls.Add(existingInput);
						inputSource.MapInput(variable, existingInput);
					}

					{
						// A 2-pixel blank label after the last input; it is not an
						// InputVariableCtrl, so ValueInputs skips it.
						Label spacer = new Label();
						spacer.AutoSize = false;
						spacer.Height = 2;
						panelInputs.Controls.Add(spacer);
					}

					// The dropped inputs and the old spacer are no longer in the panel.
					foreach (Control oldControl in oldControls)
					{
						// Controls added back to the panel have a parent again, so only the
						// dropped inputs and the previous spacer are disposed.
						if (oldControl.Parent == null)
							oldControl.Dispose();
					}

					// The evaluator is rebuilt only after every variable is mapped in inputSource.
					evaluator = formula.Eval(inputSource);

					// Focuses the first input only.
					foreach (InputVariableCtrl input in ValueInputs)
					{
						input.Focus();
						break;
					}

					LeaveFormulaEditMode();

					// we may have loaded new variable values, so we should recalculate
					formula.OnFormulaChanged();
				}
			}
		}

		/// <summary>
		/// Restores the text of the last successful parse; inputs and evaluator are untouched.
		/// </summary>
		void linkCancelEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			textFormula.Text = formula.FormulaString;
			LeaveFormulaEditMode();
		}

		/// <summary>
		/// Also the final step after a successful parse; setting status to HaveFormula before
		/// refreshing lets the value show again.
		/// </summary>
		void LeaveFormulaEditMode()
		{
			linkHelp.Visible = false;
			linkCancelEdit.Visible = false;

			foreach (InputVariableCtrl input in ValueInputs)
			{
				input.Readonly = false;
			}

			textName.ReadOnly = true;
			textFormula.ReadOnly = true;
			btnStart.Text = "&Change Formula";
			status =  FormulaStatus.HaveFormula;
			RefreshFormulaValue();
		}
		#endregion

		void inputSource_InputsChanged(object sender, EventArgs e)
		{
			RefreshFormulaValue();
		}

		void input_GraphRequested(object sender, EventArgs e)
		{
			InputVariableCtrl input = (InputVariableCtrl)sender;

			// Opens a graph of the formula over the chosen variable as a child of the same MDI
			// parent, sharing this window's inputs.
			GraphWnd gw = new GraphWnd(formula, input.Variable, inputSource);
			gw.MdiParent = MdiParent;
			gw.Show();
		}

		void input_DragStarted(object sender, EventArgs e)
		{
			InputVariableCtrl input = (InputVariableCtrl)sender;

			// The drag carries the formula, the variable and this window's inputs under
			// Utils.InputSourceDragFormat, as a copy.
			GraphWnd.InputSource source = new GraphWnd.InputSource(formula, input.Variable, inputSource);

			DataObject dataObject = new DataObject(Utils.InputSourceDragFormat, source);
			input.DoDragDrop(dataObject, DragDropEffects.Copy);
		}

		/// <summary>
		/// Yields only the InputVariableCtrl children of panelInputs, skipping the spacer label.
		/// </summary>
		IEnumerable<InputVariableCtrl> ValueInputs
		{
			get
			{
				foreach (Control input in panelInputs.Controls)
				{
					if (input is InputVariableCtrl)
					{
						yield return (InputVariableCtrl)input;
					}
				}
			}
		}

		public DynamicInput Inputs
		{
			get
			{
				return inputSource;
			}
		}

		#region Dynamic Input Source
		/// <summary>
		/// Maps each variable name to its input control and reads values straight from the
		/// controls; any mapped control's ValueChanged is forwarded as InputsChanged.
		/// </summary>
		public class DynamicInput : Formula.IDynamicSource
		{
			Dictionary<string, InputVariableCtrl> inputs = new Dictionary<string, InputVariableCtrl>();

			public void MapInput(string variable, InputVariableCtrl input)
			{
				inputs[variable] = input;
				input.ValueChanged += input_ValueChanged;
			}

			public void Reset()
			{
				foreach (InputVariableCtrl c in inputs.Values)
				{
					c.ValueChanged -= input_ValueChanged;
				}

				inputs.Clear();
			}

			/// <summary>
			/// Reports the first NaN input in dictionary order; with no inputs it returns true.
			/// </summary>
			public bool AreInputsValid(out string whyNot)
			{
				foreach (KeyValuePair<string, InputVariableCtrl> kv in inputs)
				{
					if (double.IsNaN(kv.Value.Value))
					{
						whyNot = "Need valid value for " + kv.Key;
						return false;
					}
				}

				whyNot = null;
				return true;
			}

			public event EventHandler InputsChanged;

			public IEnumerable<KeyValuePair<string, double>> Vars
			{
				get
				{
					Formula.IValueSource src = this;
					foreach (String input in inputs.Keys)
					{
						yield return new KeyValuePair<string,double>(input, src[input]);
					}
				}
			} 

			/// <summary>
			/// An unmapped name throws KeyNotFoundException from the dictionary lookup.
			/// </summary>
			double Formula.IValueSource.this[string variable]
			{
				get
				{
					return inputs[variable].Value;
				}
			}

			void input_ValueChanged(object sender, EventArgs e)
			{
				EventHandler evtHandler = InputsChanged;
				if (evtHandler != null)
					evtHandler(this, EventArgs.Empty);
			}
		}
		#endregion

		#region InitializeComponent
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panelFormula;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.TextBox textFormula;
		private System.Windows.Forms.LinkLabel linkHelp;
		private System.Windows.Forms.TableLayoutPanel panelInputs;
		private System.Windows.Forms.Label labelValue;
		private System.Windows.Forms.TextBox textName;
		private System.Windows.Forms.LinkLabel linkCancelEdit;

		/// <summary>
		/// Removing the window from _instances here keeps Instances from listing disposed windows.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_instances.Remove(this);

				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout; its sample texts "x + y ^ 4" and "x = 42" are replaced by the
		/// constructor and by RefreshFormulaValue.
		/// </summary>
		private void InitializeComponent()
		{
			panelFormula = new System.Windows.Forms.Panel();
			linkCancelEdit = new System.Windows.Forms.LinkLabel();
			textName = new System.Windows.Forms.TextBox();
			linkHelp = new System.Windows.Forms.LinkLabel();
			btnStart = new System.Windows.Forms.Button();
			textFormula = new System.Windows.Forms.TextBox();
			panelInputs = new System.Windows.Forms.TableLayoutPanel();
			labelValue = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			panelFormula.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(140, 8);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(38, 13);
			label1.TabIndex = 5;
			label1.Text = "equals";
			// 
			// panelFormula
			// 
			panelFormula.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			panelFormula.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			panelFormula.Controls.Add(linkCancelEdit);
			panelFormula.Controls.Add(textName);
			panelFormula.Controls.Add(linkHelp);
			panelFormula.Controls.Add(btnStart);
			panelFormula.Controls.Add(textFormula);
			panelFormula.Controls.Add(label1);
			panelFormula.Location = new System.Drawing.Point(8, 8);
			panelFormula.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			panelFormula.Name = "panelFormula";
			panelFormula.Size = new System.Drawing.Size(329, 132);
			panelFormula.TabIndex = 0;
			// 
			// linkCancelEdit
			// 
			linkCancelEdit.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			linkCancelEdit.AutoSize = true;
			linkCancelEdit.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			linkCancelEdit.Location = new System.Drawing.Point(244, 104);
			linkCancelEdit.Name = "linkCancelEdit";
			linkCancelEdit.Size = new System.Drawing.Size(80, 13);
			linkCancelEdit.TabIndex = 2;
			linkCancelEdit.TabStop = true;
			linkCancelEdit.Text = "cancel changes";
			linkCancelEdit.Visible = false;
			linkCancelEdit.LinkClicked += new LinkLabelLinkClickedEventHandler(linkCancelEdit_LinkClicked);
			// 
			// textName
			// 
			textName.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			           | System.Windows.Forms.AnchorStyles.Right)));
			textName.Location = new System.Drawing.Point(8, 4);
			textName.Name = "textName";
			textName.Size = new System.Drawing.Size(124, 21);
			textName.TabIndex = 4;
			textName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			textName.Enter += new System.EventHandler(textName_Enter);
			textName.Leave += new System.EventHandler(textName_Leave);
			textName.Validated += new System.EventHandler(textName_Validated);
			// 
			// linkHelp
			// 
			linkHelp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			linkHelp.AutoSize = true;
			linkHelp.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			linkHelp.Location = new System.Drawing.Point(256, 8);
			linkHelp.Name = "linkHelp";
			linkHelp.Size = new System.Drawing.Size(66, 13);
			linkHelp.TabIndex = 3;
			linkHelp.TabStop = true;
			linkHelp.Text = "formula help";
			linkHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(linkHelp_LinkClicked);
			// 
			// btnStart
			// 
			btnStart.Anchor = System.Windows.Forms.AnchorStyles.Top;
			btnStart.Location = new System.Drawing.Point(104, 100);
			btnStart.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			btnStart.Name = "btnStart";
			btnStart.Size = new System.Drawing.Size(112, 22);
			btnStart.TabIndex = 1;
			btnStart.Text = "&Start Modeling";
			btnStart.UseVisualStyleBackColor = true;
			btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// textFormula
			// 
			textFormula.AcceptsReturn = true;
			textFormula.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			             | System.Windows.Forms.AnchorStyles.Right)));
			textFormula.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			textFormula.Location = new System.Drawing.Point(8, 28);
			textFormula.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			textFormula.Multiline = true;
			textFormula.Name = "textFormula";
			textFormula.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			textFormula.Size = new System.Drawing.Size(312, 64);
			textFormula.TabIndex = 0;
			textFormula.Text = "x + y ^ 4";
			// 
			// panelInputs
			// 
			panelInputs.Anchor = ((AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			             | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			panelInputs.AutoScroll = true;
			panelInputs.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Inset;
			panelInputs.ColumnCount = 1;
			panelInputs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			panelInputs.Location = new System.Drawing.Point(8, 172);
			panelInputs.Name = "panelInputs";
			panelInputs.RowCount = 1;
			panelInputs.RowStyles.Add(new System.Windows.Forms.RowStyle());
			panelInputs.Size = new System.Drawing.Size(328, 302);
			panelInputs.TabIndex = 4;
			// 
			// labelValue
			// 
			labelValue.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			             | System.Windows.Forms.AnchorStyles.Right)));
			labelValue.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			labelValue.Location = new System.Drawing.Point(8, 144);
			labelValue.Name = "labelValue";
			labelValue.Size = new System.Drawing.Size(328, 24);
			labelValue.TabIndex = 5;
			labelValue.Text = "x = 42";
			labelValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FormulaWnd
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(344, 479);
			this.Controls.Add(labelValue);
			this.Controls.Add(panelInputs);
			this.Controls.Add(panelFormula);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.Name = "FormulaWnd";
			this.Text = "Setup Formula";
			panelFormula.ResumeLayout(false);
			panelFormula.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#region auto-compute behavior
		/// <summary>
		/// False for empty text and for the gray prompt, so the prompt is never taken as a name.
		/// </summary>
		bool HaveFormulaName
		{
			get
			{
				string name = textName.Text;
				return !String.IsNullOrEmpty(name) && name != NamePrompt;
			}
		}

		/// <summary>
		/// Picks the first case that applies: waiting while unparsed or editing, then the
		/// invalid-input reason, otherwise "name = value". Example: name box "area" and a NaN
		/// result give "area = undefined"; an unnamed formula shows "result = ..." instead.
		/// </summary>
		void RefreshFormulaValue()
		{
			if (evaluator == null || status == FormulaStatus.EditFormula)
			{
				labelValue.Text = "Waiting for formula...";
				return;
			}

			string whyNot;
			if (!inputSource.AreInputsValid(out whyNot))
			{
				labelValue.Text = whyNot;
				return;
			}

			double value = evaluator();
			string strvalue = Utils.FormatValue(value);

			if (double.IsNaN(value))
			{
				strvalue = "undefined";
			}

			string variable = textName.Text;

			if (!HaveFormulaName)
			{
				variable = "result";
			}

			labelValue.Text = variable + " = " + strvalue;
		}

		void ShowFormulaHelp()
		{
			// The dialog works on a copy of the text; the box is updated only when it closes with
			// OK.
			FormulaDebugDlg dlg = new FormulaDebugDlg();
			dlg.Formula = textFormula.Text;
			if (DialogResult.OK == dlg.ShowDialog(this))
			{
				textFormula.Text = dlg.Formula;
			}
		}

		void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ShowFormulaHelp();
		}
		#endregion

		#region name behavior
		/// <summary>
		/// Raised by Formula.Name's setter, which textName_Validated calls, so the title and value
		/// label follow the name box.
		/// </summary>
		void formula_NameChanged(object sender, EventArgs e)
		{
			this.Text = formula.NameOrDefault;
			RefreshFormulaValue();
		}

		void SetNameBoxNormal()
		{
			textName.Text = formula.Name;
			textName.ForeColor = Color.Empty;
		}

		void SetNameBoxPrompt()
		{
			textName.Text = NamePrompt;
			textName.ForeColor = Color.Gray;
		}

		/// <summary>
		/// Entering the box swaps the prompt for formula.Name, which shows as empty text when the
		/// formula has no name.
		/// </summary>
		void textName_Enter(object sender, EventArgs e)
		{
			if (textName.Text == NamePrompt)
			{
				SetNameBoxNormal();
			}
		}

		/// <summary>
		/// Leaving an empty box puts the gray prompt back.
		/// </summary>
		void textName_Leave(object sender, EventArgs e)
		{
			if (textName.Text == String.Empty)
			{
				SetNameBoxPrompt();
			}
		}

		/// <summary>
		/// An empty box or the prompt is stored as a null name, so NameOrDefault shows the default
		/// in the title.
		/// </summary>
		void textName_Validated(object sender, EventArgs e)
		{
			RefreshFormulaValue();
			string newVal = textName.Text;
			if (!HaveFormulaName)
			{
				newVal = null;
			}
			formula.Name = newVal;
		}
		#endregion	
	}
}
