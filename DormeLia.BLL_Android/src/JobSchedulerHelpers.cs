/*
 * Starts a JobInfo.Builder for the job service type T under the caller's job id; the caller adds
 * constraints, builds it and schedules it.
 */
using Android.App.Job;
using Android.Content;
using Java.Lang;

namespace DormeLia.BLL_Android
{
    public static class JobSchedulerHelpers
    {
        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId) where T : JobService
        {
            var jobServiceClass = Class.FromType(typeof(T));
            var componentName = new ComponentName(context, jobServiceClass);

            return new JobInfo.Builder(jobId, componentName);
        }
    }
}
