/*
 * Tracks one mission goal as Incomplete, Succeeded or Failed, and raises the success or failure
 * event when the result changes to that value. An optional countdown, armed with SetTimer and
 * advanced by Update, forces a chosen result and text when it runs out while the goal is still
 * incomplete.
 */
using Microsoft.Xna.Framework;

namespace TelnoVel.Lotus.Zone
{
    public class MissionObjective
    {
        public enum Result
        {
            Incomplete,
            Succeeded,
            Failed,
        }
        
        protected MissionBaseScenario   _mission;
        private Result                  _result;
        private string                  _resultText;
        private Entity                  _waypoint;
        
        private float                   _timeRemaining;
        private Result                  _timerResult;
        private string                  _timerResultText;
        private bool                    _timer;
        
        public MissionObjective(MissionBaseScenario mission)
        {
            _mission = mission;
        }
        
        public Entity Waypoint
        {
            get { return _waypoint; }
            set { _waypoint = value; }
        }
        
        public string ResultText
        {
            get { return _resultText; }
            set { _resultText = value; }
        }

        /// <summary>
        /// Setting the current value again fires nothing, and a change back to Incomplete fires no
        /// event.
        /// </summary>
        public Result ObjectiveResult
        {
            get { return _result; }
            set
            {
                if (_result != value)
                {
                    _result = value;
                    if (_result == Result.Succeeded && onSuccess != null)
                        onSuccess();
                    else if (_result == Result.Failed && onFailure != null)
                        onFailure();
                }
            }
        }
        
        public event MissionObjectiveEvent OnSuccess
        {
            add { onSuccess += value; }
            remove { onSuccess -= value; }
        }

        public event MissionObjectiveEvent OnFailure
        {
            add { onFailure += value; }
            remove { onFailure -= value; }
        }
        
        /// <summary>
        /// Example: SetTimer(Result.Failed, text, 30) fails the objective 30 seconds of game time
        /// later unless it has already ended. Calling it again restarts the count.
        /// </summary>
        public void SetTimer(Result result, string resultText, float seconds)
        {
            _timerResult = result;
            _timerResultText = resultText;
            _timeRemaining = seconds;
            _timer = true;
        }
        
        public void CancelTimer()
        {
            _timer = false;
        }
        
        public virtual void Update(GameTime gameTime)
        {
            if (_timer && _result == Result.Incomplete)
            {
                _timeRemaining -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // The timer fires below zero, not at zero. The text is set first so event handlers
                // can read it. Once the result leaves Incomplete, the countdown stops advancing.
                if (_timeRemaining < 0)
                {
                    ResultText = _timerResultText;
                    ObjectiveResult = _timerResult;
                }
            }
        }

        private MissionObjectiveEvent onSuccess;
        private MissionObjectiveEvent onFailure;
    }
}
