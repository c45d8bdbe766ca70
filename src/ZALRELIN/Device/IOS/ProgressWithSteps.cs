/*
 * Maps the progress of a multi-step job onto one overall percentage and forwards it, along with
 * error, result and abort state, to a wrapped IProgress. Each step owns an equal share of 100 /
 * stepCount, and reported values never go down. StepsProgress calls the wrapped FireComplete on
 * every step, while StepsNewProgress calls it only once, after the last step.
 */
using System;

namespace ZALRELIN.Device.IOS
{
	public class StepsProgress : IProgress, ITaskProgresser
	{
		IProgress m_progress;
		int m_total;
		int m_CurrentStep;
		bool m_completed;

		int m_lastPercent;
		int m_percent;

		public StepsProgress(IProgress progress, int stepCount)
		{
			m_progress = progress;
			m_total = stepCount;
			m_CurrentStep = 0;
		}

		public void OnProgress(int percent)
		{
			//0，1，2，3 - 0 / 3, 1 / 3, 2 / 3
			int step_percent = 100 / this.m_total;
			// With 3 steps each share is 33, so step 1 at 50 percent gives 33 + 16 = 49. The last
			// step ends at 99 because of integer division, and a stepCount of zero makes the share
			// division throw.
			int iPercent = step_percent * this.m_CurrentStep + step_percent * percent / 100;
			iPercent = Math.Min(100, iPercent);

			if (m_lastPercent > iPercent)
			{
				iPercent = m_lastPercent;	// 本应用程序你的进度只能严格增长
			}

			// Only a changed value is forwarded, so a repeated or lower report reaches the wrapped
			// progress at most once per new percentage.
			if (m_lastPercent != iPercent)
			{
				m_lastPercent = iPercent;
				m_percent = iPercent;

				m_progress.OnProgress(iPercent);

			}
		}

		public bool UserAbort
		{
			get 
			{ 
				return m_progress.UserAbort;
			}
		}

		public void FireComplete()
		{
			PerformStep();	
		
		}

		public void FinalComplete()
		{
			if (!m_completed)
			{
				m_progress.FireComplete();
				m_completed = true;
			}
		}

		public virtual void PerformStep()
		{
			m_CurrentStep ++;

			OnProgress(0);

			// Every step calls the wrapped FireComplete. The last step also sets m_completed,
			// after which ProgressPercentage reports 100.
			if (m_CurrentStep >= m_total && !m_completed )
			{
				m_progress.FireComplete();
				m_completed = true;
			}
			else
			{
				m_progress.FireComplete();
			}
		}

		public int CurrentStep
		{
			get
			{
				return this.m_CurrentStep;
			}
			protected set
			{
				this.m_CurrentStep = value;
			}
		}


		public string ErrorText
		{
			get 
			{ 
				return m_progress.ErrorText;
			}
			set
			{
				m_progress.ErrorText = value;
			}
		}

		public Int32 ErrorCode
		{
			get
			{
				return m_progress.ErrorCode;
			}
			set
			{
				m_progress.ErrorCode = value;
			}
		}


		public SyncResult SyncResult
		{
			get
			{
				return m_progress.SyncResult;
			}
			set
			{
				m_progress.SyncResult = value;
			}
		}


		
		public object SyncRoot
		{
			get 
			{ 
				return this.m_progress.SyncRoot;
			}
		}
		
		
		public bool Completed
		{
			get
			{
				return this.m_completed;
			}
			protected set
			{
				m_completed = value;
			}
		}

		public int ProgressPercentage
		{
			get 
			{ 
                if (Completed)
                {
                    return 100;
                }

			    return m_percent;
			}
		}

	}

	public class StepsNewProgress : StepsProgress
	{
		IProgress m_progress;
		int m_total;

		public StepsNewProgress(IProgress progress, int stepCount) :
			base(progress, stepCount)
		{
			m_progress = progress;
			m_total = stepCount;
		}

		public override void PerformStep()
		{
			CurrentStep = CurrentStep + 1;
			OnProgress(0);
			
			if (this.CurrentStep >= m_total)
			{
				if (!Completed)
				{
					m_progress.FireComplete();
					Completed = true;
				}
			}

		}
	}
}
