/*
 * Runs the Sellario request types against a connected server and checks how their responses map
 * onto result types: the current user with favorites and others, name-filtered and paged user
 * lists, projects, tasks with their optional fields and filters, comments, followers, invitations
 * and errors. The error test covers three sources: the service's own error body, a user whose
 * email was changed in a fresh server's settings before connecting, and a 500 reply the client
 * cannot read a Sellario code from. Guids in names keep each run's tasks distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Elnerex.Wildcat.RestClient.Sellario;
using Xunit;

namespace Elnerex.Wildcat.RestClient.Tests
{
    public class SellarioTests
    {
        [Fact]
        public void CurrentUserComesWithConnectionsAndUsersArePaged()
        {
            Env.Connect();
            var me = Env.Direct<GetCurrentUserResponseData>(new GetCurrentUserRequest());
            Assert.Equal("ann@example.com", me.CurrentUser.Email);
            Assert.Equal(UserRole.Pro, me.CurrentUser.Role);
            Assert.Equal("Bob Baker", Assert.Single(me.Favorites).Name);
            Assert.Contains(me.Others, u => u.Name == "Cid Cole");

            var named = new GetUsersRequest();
            // The name filter "cole" is expected to match only Cid Cole, id 3.
            named.AddName("cole");
            Assert.Equal(3, Assert.Single(Env.Direct<List<SellarioUserData>>(named)).Id);
            var page = new GetUsersRequest();
            page.AddLimit(1);
            page.AddOffset(1);
            Assert.Equal("cid@example.com", Assert.Single(Env.Direct<List<SellarioUserData>>(page)).Email);
        }

        [Fact]
        public void ProjectsAreListedAndCreated()
        {
            Env.Connect();
            var projects = Env.Direct<GetProjectsRequestResults>(new GetProjectsRequest());
            Assert.Equal("Launch", Assert.Single(projects.FavoriteProjects).Name);
            Assert.Contains(projects.OtherProjects, p => p.Name == "Research");

            var created = Env.Direct<SellarioProjectData>(new CreateProjectRequest("Roadmap"));
            Assert.Equal("Roadmap", created.Name);
            // The path is built from the new id, so it is checked against created.Id rather than a
            // fixed string.
            Assert.Equal("/projects/" + created.Id, created.Path);
            Assert.True(created.IsActive);
            Assert.Contains(Env.Direct<GetProjectsRequestResults>(new GetProjectsRequest()).OtherProjects, p => p.Id == created.Id);
        }

        [Fact]
        public void TasksAreCreatedReadUpdatedAndFiltered()
        {
            Env.Connect();
            var create = new CreateTaskRequest("Write the spec " + Guid.NewGuid().ToString("N"));
            // Owner 2 and project 3 come back as Bob Baker and Research, and the creator as the
            // connected user, Ann Archer.
            create.AddOwnerId(2);
            create.AddProjectId(3);
            create.AddProgress(40);
            create.AddStartDate(new DateTime(2031, 3, 1));
            create.AddTargetDate(new DateTime(2031, 3, 15));
            create.AddTimeEstimate(8);
            create.AddTimeActual(3);
            var task = Env.Direct<SellarioTaskExtendedData>(create);
            Assert.Equal("Bob Baker", task.Owner.Name);
            Assert.Equal("Research", task.Project.Name);
            Assert.Equal("Ann Archer", task.Creator.Name);
            Assert.Equal(new DateTime(2031, 3, 15), task.TargetDate);
            Assert.Equal(new DateTime(2031, 3, 1), task.StartDate);
            Assert.Equal(8, task.TimeEstimate);
            Assert.Equal(3, task.TimeActual);
            Assert.Equal(TaskState.Active, task.State);

            var byEmail = new CreateTaskRequest("Review " + Guid.NewGuid().ToString("N"));
            byEmail.AddEmail("cid@example.com");
            byEmail.AddTargetDate(new DateTime(2031, 4, 1));
            byEmail.AddProgress(90);
            Assert.Equal(3, Env.Direct<SellarioTaskExtendedData>(byEmail).Owner.Id);

            var update = new UpdateTaskRequest(task.Id);
            update.AddName("Spec written");
            update.AddProgress(45);
            Assert.Equal("Spec written", Env.Direct<SellarioTaskExtendedData>(update).Name);
            var read = Env.Direct<SellarioTaskExtendedData>(new GetTaskRequest(task.Id));
            Assert.Equal(45, read.Progress);
            Assert.Equal("Bob Baker", read.Owner.Name);

            // The first task passes every filter: target date after the minimum, progress 45 under
            // 50, state Active, matching start date; the second task fails with progress 90 above
            // 50 and no start date.
            var filtered = new GetTasksRequest();
            filtered.AddMinimumTargetDate(new DateTime(2031, 1, 1));
            filtered.AddMaximumProgress(50);
            filtered.AddStates(TaskState.Active, TaskState.Snoozing);
            filtered.AddStartOnDate(new DateTime(2031, 3, 1));
            Assert.Equal(task.Id, Assert.Single(Env.Direct<List<SellarioTaskData>>(filtered)).Id);
        }

        [Fact]
        public void TasksTakeCommentsFollowersAndInvitationsAreSent()
        {
            Env.Connect();
            var task = Env.Direct<SellarioTaskExtendedData>(new CreateTaskRequest("Discuss " + Guid.NewGuid().ToString("N")));
            // Text with &, ? and % checks that these characters survive the round trip.
            Assert.Equal("Done & dusted? 100%", Env.Direct<SellarioTaskCommentData>(new CreateTaskCommentRequest(task.Id, "Done & dusted? 100%")).Text);
            Assert.Equal("Done & dusted? 100%", Assert.Single(Env.Direct<SellarioTaskExtendedData>(new GetTaskRequest(task.Id)).Comments).Text);

            // Followers are given both by id (2) and by email (cid, id 3), and the reply lists
            // both ids in that order.
            var followers = Env.Direct<List<SellarioUserData>>(new AddTaskFollowerRequest(task.Id, new List<int> { 2 }, new List<string> { "cid@example.com" }));
            Assert.Equal(new[] { 2, 3 }, followers.Select(f => f.Id));

            var newcomer = "new-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // Three addresses give one of each outcome: a new address invited, a malformed one
            // listed as invalid, and an existing user's reported as existing.
            var results = Env.Direct<SellarioInvitationResults>(new CreateInvitationsRequest(new[] { newcomer, "not-an-address", "bob@example.com" }, "Join us & plan"));
            Assert.Equal("ann@example.com", results.Actor.Email);
            var invitation = Assert.Single(results.Invitations);
            Assert.Equal(newcomer, invitation.Invitee.Email);
            Assert.Equal("Join us & plan", invitation.PersonalizedMessage);
            Assert.False(invitation.Accepted);
            Assert.Equal(newcomer, Assert.Single(results.Invitees).Email);
            Assert.Equal("bob@example.com", Assert.Single(results.ExistingUsers).Email);
            Assert.Equal(new[] { "not-an-address" }, results.InvalidEmails);
        }

        [Fact]
        public void ErrorsCarryTheServiceCodeAndMessage()
        {
            Env.Connect();
            // An unknown id yields a RestRequestError in place of the task, with code and message
            // taken from the service's error body.
            var unknown = Env.Direct<RestRequestError>(new GetTaskRequest(987654));
            Assert.Equal(HttpStatusCode.NotFound, unknown.HttpStatusCode);
            Assert.Equal("SELLARIO_ERROR", unknown.ErrorType);
            Assert.Equal(404, unknown.RestErrorCode);
            Assert.Equal("Task not found", unknown.ErrorMessage);
            var unnamed = Env.Direct<RestRequestError>(new CreateTaskRequest(""));
            Assert.Equal(422, unnamed.RestErrorCode);
            Assert.Equal("Task name is required", unnamed.ErrorMessage);

            using (var server = new StandIn(Env.WriteSettings(s => s.Replace("\"id\": 3, \"email\": \"cid@", "\"id\": 3, \"email\": \"gone@"))))
            {
                Env.Connect("cid@example.com", "cid-secret", server.Url);
                var token = Env.Direct<RestRequestError>(new GetCurrentUserRequest());
                Assert.Equal(HttpStatusCode.Unauthorized, token.HttpStatusCode);
                Assert.Equal(401, token.RestErrorCode);
            }

            // The client cannot read a Sellario code from this reply, so it reports code -1 and a
            // fixed message instead.
            using (var listener = new Listener(head => "HTTP/1.1 500 Internal Server Error\r\n{\"error\":{\"code\":7,\"message\":\"no header\"}}"))
            {
                Env.Connect(url: listener.Url);
                var missing = Env.Direct<RestRequestError>(new GetProjectsRequest());
                Assert.Equal(HttpStatusCode.InternalServerError, missing.HttpStatusCode);
                Assert.Equal(-1, missing.RestErrorCode);
                Assert.Equal("Failed to parse sellario error code", missing.ErrorMessage);
            }
        }
    }
}
