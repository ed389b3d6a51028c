/*
 * A PlayMaker action that checks an integer against two inclusive ranges and fires exactly one of
 * three events to eventTarget for each comparison. OnEnter compares once and finishes unless
 * EveryFrame is set; while the action keeps running, GameUpdateLoop repeats the comparison.
 */
using UnityEngine;

namespace WelneNo
{
    [HutongGames.PlayMaker.Tooltip("Sends various events depending on whether a number falls in an inner range, an outer range, or outwith all ranges.")]
    public class InnerOuterRange : PausableFSMStateAction
    {
        public HutongGames.PlayMaker.FsmInt Number;

        public HutongGames.PlayMaker.FsmEventTarget eventTarget;
        public HutongGames.PlayMaker.FsmEvent innerRangeEvent;
        public HutongGames.PlayMaker.FsmEvent outerRangeEvent;
        public HutongGames.PlayMaker.FsmEvent outOfRangeEvent;

        [HutongGames.PlayMaker.Tooltip("The minimum value of the outer range (inclusive).")]
        public HutongGames.PlayMaker.FsmInt outerRange_Min;
        [HutongGames.PlayMaker.Tooltip("The maximum value of the outer range (inclusive).")]
        public HutongGames.PlayMaker.FsmInt outerRange_Max;
        [HutongGames.PlayMaker.Tooltip("The minimum value of the inner range (inclusive).")]
        public HutongGames.PlayMaker.FsmInt innerRange_Min;
        [HutongGames.PlayMaker.Tooltip("The maximum value of the inner range (inclusive).")]
        public HutongGames.PlayMaker.FsmInt innerRange_Max;

        public bool EveryFrame;

        public override void OnEnter()
        {
            doComparison();

            if (!EveryFrame)
                Finish();
        }

        public override void GameUpdateLoop()
        {
            doComparison();
        }

        public void doComparison(
            )
        {
            // The inner range is only tested inside the outer one, so any part of it that lies
            // outside the outer range sends outOfRangeEvent; with outer 0 to 10 and inner 3 to 5,
            // a value of 4 gives inner, 8 gives outer and 12 gives out of range.
            if(Number.Value >= outerRange_Min.Value && Number.Value <= outerRange_Max.Value)
            {
                if(Number.Value >= innerRange_Min.Value && Number.Value <= innerRange_Max.Value)
                {
                    Fsm.Event(eventTarget, innerRangeEvent);
                }
                else
                {
                    Fsm.Event(eventTarget, outerRangeEvent);
                }
            }

            else
            {
                Fsm.Event(eventTarget, outOfRangeEvent);
            }
        }
    }
}
