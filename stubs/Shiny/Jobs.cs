// Stands in for Shiny's background jobs (Shiny.Jobs, and AddJobs in Shiny): registered jobs are created through DI
// and run on request, or all together when the phone plays the OS's background run.
using Microsoft.Extensions.DependencyInjection;
using Shiny.Jobs;

namespace Shiny.Jobs
{
	public interface IJob
	{
		Task Run(JobInfo jobInfo, CancellationToken cancelToken);
	}

	public enum InternetAccess { None, Any, Unmetered }

	public record JobInfo(string Identifier, Type JobType)
	{
		public InternetAccess RequiredInternetAccess { get; init; }
	}

	public interface IJobManager
	{
		void Register(JobInfo jobInfo);
		IList<JobInfo> GetJobs();
		Task Run(string identifier, CancellationToken cancelToken = default);
		Task RunAll(CancellationToken cancelToken = default);
		Task RunTask(string taskName, Func<CancellationToken, Task> task);
	}

	public class JobManager(IServiceProvider services) : IJobManager
	{
		readonly Dictionary<string, JobInfo> jobs = new();

		public void Register(JobInfo jobInfo) { lock (jobs) jobs[jobInfo.Identifier] = jobInfo; }

		public IList<JobInfo> GetJobs() { lock (jobs) return jobs.Values.ToList(); }

		public Task Run(string identifier, CancellationToken cancelToken = default)
		{
			JobInfo jobInfo;
			lock (jobs)
				if (!jobs.TryGetValue(identifier, out jobInfo)) throw new ArgumentException($"No job registered as '{identifier}'.");
			return Run(jobInfo, cancelToken);
		}

		// As the OS would: every registered job whose internet requirement is met, one after another.
		public async Task RunAll(CancellationToken cancelToken = default)
		{
			bool online = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
			foreach (var jobInfo in GetJobs().Where(j => online || j.RequiredInternetAccess == InternetAccess.None))
				await Run(jobInfo, cancelToken);
		}

		public Task RunTask(string taskName, Func<CancellationToken, Task> task) => task(CancellationToken.None);

		Task Run(JobInfo jobInfo, CancellationToken cancelToken) =>
			((IJob)ActivatorUtilities.CreateInstance(services, jobInfo.JobType)).Run(jobInfo, cancelToken);
	}
}

namespace Shiny
{
	public static class ShinyJobsServiceCollectionExtensions
	{
		public static IServiceCollection AddJobs(this IServiceCollection services) => services.AddSingleton<IJobManager, JobManager>();
	}
}
