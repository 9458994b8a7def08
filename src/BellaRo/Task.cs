/*
 * Defines the contract every crew task keeps with TaskBasedCaptain. Initialize is called once and
 * returns false to be left out. Each frame then brings Update, release of finished crews, a crew
 * request through IsRequireMoreCrew, ranking by DistanceToTask and assignment through InCharge,
 * while Dismiss and DismissByCrew take crew back. The class also holds the ship and captain and
 * builds the debugger's status strings.
 */
namespace BellaRo {
    public abstract class Task {
        protected Ship mShip;
        protected TaskBasedCaptain mCaptain;

        private string debugStatus = "---";

        protected Task() {}

        public abstract bool InCharge(Crew crew);
        public abstract Crew[] Dismiss(int amount);
        public abstract Crew DismissByCrew(Crew crew);
        public abstract bool IsRequireMoreCrew(out int amount);
        public abstract void Update(float deltaTime);

        // real-time check, prepare it to reuse
        // don't take his task into release crew
        public abstract bool HaveFinishTaskCrews();

        /// <summary>
        /// The default writes nothing and leaves index unchanged.
        /// </summary>
        public virtual void ReleaseFinishTaskCrew(Crew[] canBeReleasedCrews, ref int index) {}

        public virtual bool Initialize(Ship ship, TaskBasedCaptain captain) {
            mShip = ship;
            mCaptain = captain;
            return true;
        }

        public abstract int DistanceToTask(Crew crew);

        public virtual void UpdateDebugStatus(string status) {
            debugStatus = status;
        }

        public virtual void ReportDebugStatus(out string highlighted, out string normal) {
            highlighted = "---";
            normal = "---";
        }

        /// <summary>
        /// Wraps a non-empty first argument in parentheses and appends text, so ("CloakTask", "
        /// on") gives "(CloakTask) on"; an empty first argument yields text alone.
        /// </summary>
        protected string GenerateHeadingDebugString(string parentheses, string text) {
            return (parentheses != string.Empty ? "(" : string.Empty) +
                    parentheses +
                    (parentheses != string.Empty ? ")" : string.Empty) +
                    text;
        }

        /// <summary>
        /// Joins the two parts with " / " only when both are non-empty, and appends the tag in
        /// angle brackets only when tagCondition holds and the tag is non-empty.
        /// </summary>
        protected string GenerateDebugString(string beforeSlash, string afterSlash, string tagStatus, bool tagCondition) {
            if (!tagCondition) {
                tagStatus = string.Empty;
            }
            return beforeSlash +
                    (beforeSlash == string.Empty || afterSlash == string.Empty ? string.Empty : " / ") +
                    afterSlash +
                    (tagStatus != string.Empty ? "<" : string.Empty) +
                    tagStatus +
                    (tagStatus != string.Empty ? ">" : string.Empty);
        }
    }
}
