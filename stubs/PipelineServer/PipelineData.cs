// Stand-in for the Pipeline web service's store: the site's version, the users, houses and jobs read
// from the data file given at the server's start.
using System.Collections.Generic;
using Pipeline.Shared.DataTypes.Entities;

namespace PipelineServer
{
    public class PipelineData
    {
        public string Version { get; set; }
        public List<PipelineUser> Users { get; set; } = new List<PipelineUser>();
        public List<House> Houses { get; set; } = new List<House>();
        public List<PipelineJob> Jobs { get; set; } = new List<PipelineJob>();
    }

    public class PipelineUser
    {
        public string Name { get; set; }
        public string Password { get; set; }
    }

    // A job of a house, listed for the user it belongs to; only active jobs are listed as active.
    public class PipelineJob
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public int HouseId { get; set; }
        public string User { get; set; }
        public bool Active { get; set; }
    }
}
