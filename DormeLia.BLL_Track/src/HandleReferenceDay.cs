/*
 * Advances a user's project state and current reference day, based on today's date and the user's
 * list of reference days. EvaluateStateAndReferenceDay runs the state rules on Login.AppUser,
 * stores the result back there and saves it in the background. The rules compare today with the
 * current reference day. They then call SetNewReferenceDay, which moves the user to the earliest
 * future reference day, or disables the project when none is left.
 */
using DormeLia.Common;
using DormeLia.Common.Interface;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DormeLia.BLL_Track
{
    /// <summary>
    /// Static class to handle reference days and ProjectState
    /// </summary>
    public static class HandleReferenceDay
    {
        /// <summary>
        /// Evaluate and set new reference if needed
        /// </summary>
        /// <returns></returns>
        public static IUser EvaluateStateAndReferenceDay()
        {
            // With no user or no reference days, the user is returned unchanged and nothing is
            // saved.
            if (Login.AppUser == null || Login.AppUser.ReferenceDays == null || Login.AppUser.ReferenceDays.Count == 0)
            {
                return Login.AppUser;
            }

            Login.AppUser = EvaluateStateAndReferenceDayHandle(Login.AppUser);

            //Save Changes to DB
            Task.Run(async () =>
            {
                // The save is not awaited: the updated user is returned at once, and save errors
                // reach only Sentry through LogExceptions.
                await DbHandler.AddUpdateUser(Login.AppUser);
            }).LogExceptions();

            return Login.AppUser;
        }

        private static IUser EvaluateStateAndReferenceDayHandle(IUser user)
        {
		    // Started and NoActivityCheck always move to the next future reference day without
		    // flagging a change message; the check states work on a three-day window from the
		    // current reference day.
		    switch (user.ProjectState)
            {
                case ProjectStep.Started:
                    {
                        return SetNewReferenceDay(user, false);
                    }
                case ProjectStep.NoActivityCheck:
                    {
                        return SetNewReferenceDay(user, false);
                    }
                case ProjectStep.ActivityCheckSuitable:
                    {
                        if (!user.CurrentReferenceDay.HasValue)
                        {
                            return SetNewReferenceDay(user, true);
                        }

                        // Example with a Monday reference day: on Monday the state becomes
                        // ActivityCheckUnSuitable, on Tuesday or Wednesday NoAlternative, and from
                        // Thursday on a new reference day is chosen.
                        if (user.CurrentReferenceDay.Value.Date == DateTime.Now.Date)
                        {
                            user.ProjectState = ProjectStep.ActivityCheckUnSuitable;
                            return user;
                        }

                        if (DateTime.Now.Date > user.CurrentReferenceDay.Value.Date && DateTime.Now.Date < user.CurrentReferenceDay.Value.AddDays(3).Date)
                        {
                            user.ProjectState = ProjectStep.NoAlternative;
                            return user;
                        }

                        if (DateTime.Now.Date >= user.CurrentReferenceDay.Value.AddDays(3).Date)
                        {
                            return SetNewReferenceDay(user, true);
                        }

                        // Reached when today is before the reference day; the user is left as is.
                        return user;
                    }
                case ProjectStep.ActivityCheckUnSuitable:
                    {
                        if (!user.CurrentReferenceDay.HasValue)
                        {
                            return SetNewReferenceDay(user, true);
                        }

                        // Unlike ActivityCheckSuitable, being on the reference day itself leaves
                        // this state unchanged.
                        if (DateTime.Now.Date > user.CurrentReferenceDay.Value.Date
                            && DateTime.Now.Date < user.CurrentReferenceDay.Value.AddDays(3).Date)
                        {
                            user.ProjectState = ProjectStep.NoAlternative;
                            return user;
                        }

                        if (DateTime.Now.Date >= user.CurrentReferenceDay.Value.AddDays(3).Date)
                        {
                            return SetNewReferenceDay(user, true);
                        }

                        return user;
                    }
                case ProjectStep.NoAlternative:
                    {
                        if (!user.CurrentReferenceDay.HasValue)
                        {
                            return SetNewReferenceDay(user, true);
                        }

                        // NoAlternative ends only once three days have passed since the reference
                        // day.
                        if (DateTime.Now.Date >= user.CurrentReferenceDay.Value.AddDays(3).Date)
                        {
                            return SetNewReferenceDay(user, true);
                        }
                        return user;
                    }
                case ProjectStep.Disabled:
                    return user;
                default:
                    return user;
            }
        }

        /// <summary>
        /// Change the reference day according to the given days in the ReferenceDays list
        /// </summary>
        /// <param name="user"></param>
        /// <param name="showNewReferenceDayMessage"></param>
        /// <returns></returns>
        public static IUser SetNewReferenceDay(IUser user, bool showNewReferenceDayMessage)
        {
            if (user == null || user.ReferenceDays == null || user.ReferenceDays.Count == 0)
                return user;

            // Only days strictly after today count. Example: reference days on the 3rd, 5th and
            // 9th, with today the 5th, select the 9th.
            var newReferenceDay = user.ReferenceDays.Where(x => x.Date.Date > DateTime.Now.Date).OrderBy(x => x.Date.Date).FirstOrDefault();
            if (newReferenceDay != null)
            {
                // The change message is flagged only when a previous reference day existed, the
                // new day differs from it and the caller asked for it.
                if (user.CurrentReferenceDay.HasValue &&
                    user.CurrentReferenceDay.Value.Date != newReferenceDay.Date.Date &&
                    showNewReferenceDayMessage)
                {
                    user.ReferenceDayChangeShow = ReferenceDayChange.Show;
                }

                // Relies on the enum order: states that compare above ActivityCheckSuitable are
                // reset to it, and lower states keep their value.
                if (user.ProjectState > ProjectStep.ActivityCheckSuitable)
                    user.ProjectState = ProjectStep.ActivityCheckSuitable;
                user.CurrentReferenceDay = newReferenceDay.Date;

                System.Console.WriteLine(user.ReferenceDayChangeShow);
                return user;
            }
            else
            {
                // With no future reference day left, the message is hidden and the project is
                // disabled; CurrentReferenceDay keeps its old value.
                user.ReferenceDayChangeShow = ReferenceDayChange.Hide;
                user.ProjectState = ProjectStep.Disabled;
                return user;
            }
        }
    }
}
