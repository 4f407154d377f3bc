/*
 * Holds an in-memory snapshot of users, groups and ACLs fetched from an ISecurityService, and
 * answers name lookups and permission questions against it. FetchFrom loads everything.
 * RefreshUserGroups and RefreshAcls each re-fetch one half and build a new instance from the rest
 * of the current one, so an instance is not changed after construction. ACLs form chains through
 * ParentUuid, which GetParentAclFor resolves over a Uuid-keyed map. GetAclList walks such a chain
 * upward, and both permission evaluation and principal listing go through it. User and group names
 * match case-insensitively.
 */
using log4net;
using QdbInterfaces;
using QdbSecurityService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using AbstractAcl = QdbSecurityService.AbstractAcl;
using AbstractSecurityEntity = QdbSecurityService.AbstractSecurityEntity;
using Acl = QdbSecurityService.Acl;
using Permission = QdbSecurityService.Permission;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{

    public class SecurityObjects
    {
        private static readonly ILog Log = LogManager.GetLogger("SecurityObjects");

        public const string AdministratorUserName = "Administrator";

        public const string AdministratorGroupName = "ROLE_ADMINISTRATOR";
        public const string AnonymousGroupName = "ROLE_ANONYMOUS";


        /// <summary>
        /// Set from the service's authentication type at construction; when true, IsAdministrator
        /// treats every non-null user as an administrator.
        /// </summary>
        private readonly bool _IsWindowsOrCertificateAuthenticationType;

        /// <summary>
        /// Keyed by name with OrdinalIgnoreCase, so "admin" and "Admin" are the same key, and the
        /// constructor rejects such pairs as duplicates.
        /// </summary>
        private readonly Dictionary<string, User> _Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Authority> _Groups = new Dictionary<string, Authority>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds every ACL by its own Uuid (inspection plan, catalogue and configuration ACLs
        /// together) so ParentUuid links can be followed. It is filled through the indexer, so a
        /// later ACL with the same Uuid replaces an earlier one.
        /// </summary>
        private readonly Dictionary<Guid, AbstractAcl> _AclDict = new Dictionary<Guid, AbstractAcl>();
        private readonly Dictionary<Guid, CatalogueAcl> _CatalogueAclDict = new Dictionary<Guid, CatalogueAcl>();
        /// <summary>
        /// Maps inspection plan ACLs by the Uuid of their part for GetAclForPart. Root part ACLs
        /// rejected in the constructor are absent here but still reachable through _AclDict.
        /// </summary>
        private readonly Dictionary<Guid, Acl> _PartUuidAclDict = new Dictionary<Guid, Acl>();


        /// <summary>
        /// Builds the lookup maps in order: users, groups, inspection plan ACLs, catalogue ACLs,
        /// then the configuration ACL. The configuration ACL's entry overwrites any earlier ACL
        /// with the same Uuid.
        /// </summary>
        private SecurityObjects(User[] users, Authority[] groups, Acl[] inspectionPlanAcls, ConfigurationAcl configurationAcl, CatalogueAcl[] catalogAcls, bool isWindowsOrCertificateAuthenticationType)
        {
            _IsWindowsOrCertificateAuthenticationType = isWindowsOrCertificateAuthenticationType;

            foreach( User user in users )
            {
                // Dictionary.Add throws ArgumentException on an existing key; it is rewrapped to
                // name both clashing users, which may differ only in case.
                try
                {
                    _Users.Add(user.Name, user);
                }
                catch( ArgumentException ex )
                {
                    throw new ArgumentException("Duplicate user found: \"" + user.Name + "\" vs. \"" + _Users[user.Name].Name + "\"", ex);
                }
            }

            foreach( Authority group in groups )
            {
                try
                {
                    _Groups.Add(group.Name, group);
                }
                catch( ArgumentException ex )
                {
                    throw new ArgumentException("Duplicate group found: \"" + group.Name + "\" vs. \"" + _Groups[group.Name].Name + "\"", ex);
                }
            }

            InspectionPlanAcls = inspectionPlanAcls;
            ConfigurationAcl = configurationAcl;

            foreach (var acl in InspectionPlanAcls)
            {
                _AclDict[acl.Uuid] = acl;
                // A part ACL on the root path is kept only when its Uuid is empty or equals the
                // root part ACL Uuid. Any other root ACL is logged and left out of the part map,
                // but it stays in _AclDict.
                if (acl.Part.Path.IsRoot && acl.Uuid != Guid.Empty && acl.Uuid != AclUuids.UuidForRootPartAcl)
                {
                    Log.Debug($"Ignoring invalid root part acl with uuid {acl.Uuid}");
                }
                else
                {
                    // Add throws ArgumentException if two kept ACLs belong to the same part Uuid.
                    _PartUuidAclDict.Add(acl.Part.Uuid, acl);
                }
            }

            foreach (var catalogueAcl in catalogAcls)
            {
                _AclDict[catalogueAcl.Uuid] = catalogueAcl;
                // Likewise throws for a second ACL on the same catalogue Uuid.
                _CatalogueAclDict.Add(catalogueAcl.CatalogueUuid, catalogueAcl);
            }

            _AclDict[ConfigurationAcl.Uuid] = ConfigurationAcl;
        }

        /// <summary>
        /// Builds a new array on every read, so callers may hold or change it without affecting the
        /// maps.
        /// </summary>
        public User[] Users
        {
            get
            {
                return _Users.Values.ToArray();
            }
        }


        public Authority[] Groups
        {
            get
            {
                return _Groups.Values.ToArray();
            }
        }

        public ConfigurationAcl ConfigurationAcl { get; }

        public Acl[] InspectionPlanAcls { get; }


        /// <summary>
        /// Compares the reported authentication type with the Windows and Certificate enum names,
        /// ignoring case; each fetch or refresh makes one ServiceInformation call for this.
        /// </summary>
        private static bool IsWindowsOrCertificateAuthenticationType(ISecurityService service)
        {
            string authenticationType = service.ServiceInformation().AuthenticationType;
            return String.Equals(authenticationType, AuthenticationType.Windows.ToString(), StringComparison.OrdinalIgnoreCase)
                    || String.Equals(authenticationType, AuthenticationType.Certificate.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Loads users, groups, part ACLs, catalogue ACLs and the configuration ACL in five service
        /// calls. A duplicate name, part key or catalogue key in the results makes construction
        /// throw.
        /// </summary>
        public static SecurityObjects FetchFrom(ISecurityService service)
        {
            var users = service.GetUsers(new GetUsers());
            var groups = service.GetAuthorities(new GetAuthorities());
            var acls = service.GetAcls(new GetAcls());
            var catalogAcls = service.GetCatalogueAcls(new GetCatalogueAcls());
            var configurationAcl = service.GetConfigurationAcl(new GetConfigurationAcl());
            return new SecurityObjects(users, groups, acls, configurationAcl, catalogAcls, IsWindowsOrCertificateAuthenticationType(service));
        }

        /// <summary>
        /// Returns a new snapshot with fresh users and groups while reusing this instance's ACL
        /// arrays; the current instance is left as it is.
        /// </summary>
        public SecurityObjects RefreshUserGroups(ISecurityService service)
        {
            var users = service.GetUsers(new GetUsers());
            var groups = service.GetAuthorities(new GetAuthorities());

            return new SecurityObjects(users, groups, InspectionPlanAcls, ConfigurationAcl, _CatalogueAclDict.Values.ToArray(), IsWindowsOrCertificateAuthenticationType(service));
        }

        /// <summary>
        /// Counterpart of RefreshUserGroups: fresh ACLs, with users and groups copied out of this
        /// snapshot through the Users and Groups properties.
        /// </summary>
        public SecurityObjects RefreshAcls(ISecurityService service)
        {
            var acls = service.GetAcls(new GetAcls());
            var catalogAcls = service.GetCatalogueAcls(new GetCatalogueAcls());
            var configurationAcl = service.GetConfigurationAcl(new GetConfigurationAcl());

            return new SecurityObjects(Users, Groups, acls, configurationAcl, catalogAcls, IsWindowsOrCertificateAuthenticationType(service));
        }

        /// <summary>
        /// Returns null for a null ACL, for one whose Uuid is empty, or when ParentUuid names no
        /// ACL in this snapshot; an ACL with an empty Uuid therefore ends a chain.
        /// </summary>
        public AbstractAcl GetParentAclFor(AbstractAcl current)
        {
            if (current is null)
            {
                return null;
            }
            if (current.Uuid == Guid.Empty)
            {
                return null;
            }

            if (!_AclDict.TryGetValue(current.ParentUuid, out AbstractAcl parentAcl))
                return null;

            return parentAcl;
        }

        public User GetUserForName(string userName)
        {
            if (String.IsNullOrEmpty(userName))
                return null;

            if (!_Users.TryGetValue(userName, out User user))
                return null;

            return user;
        }

        public Authority GetGroupForName(string groupName)
        {
            if (String.IsNullOrEmpty(groupName))
                return null;

            if (!_Groups.TryGetValue(groupName, out Authority authority))
                return null;

            return authority;
        }

        /// <summary>
        /// Users are looked up first, so a user and a group with the same name resolve to the user.
        /// Returns null when neither exists or the name is null or empty.
        /// </summary>
        public AbstractSecurityEntity GetPrincipalForName(string name)
        {
            AbstractSecurityEntity result = GetUserForName(name);
            result = result ?? GetGroupForName(name);

            return result;
        }

        public User[] GetAllUsersForGroup(Authority group)
        {
            return _Users.Values.Where(user => user.IsInGroup(group)).ToArray();
        }

        /// <summary>
        /// Walks from acl up through its parents, nearest first. The result starts true for
        /// AdministratePermissions, or for StructureRead on the root part ACL when
        /// allowStructureReadForRootAcl is set; a null acl returns that start value. On each ACL, a
        /// grant to the set from SidSetForUserAndGrantedGroups sets the result true. A deny to that
        /// set returns false at once, unless the same ACL grants the permission to the
        /// SidSetForUser set, which overrides the deny and lets the walk go on.
        /// </summary>
        public bool IsEffectivePermissionGranted(AbstractAcl acl, AbstractSecurityEntity principal, Permission permission, bool allowStructureReadForRootAcl = true)
        {
            bool isRootPartAcl = acl != null && acl.Uuid == AclUuids.UuidForRootPartAcl;
            bool granted = permission == Permission.AdministratePermissions || (allowStructureReadForRootAcl && (permission == Permission.StructureRead) && isRootPartAcl);

            if( acl is null )
                return granted;

            SidSet userSid = SidSet.SidSetForUser(principal);
            SidSet sidset = SidSet.SidSetForUserAndGrantedGroups(principal);

            IEnumerable<AbstractAcl> aclList = GetAclList(acl);

            foreach( AbstractAcl current in aclList )
            {
                if( current.IsPermissionGranted(sidset, permission) )
                    granted = true;

                // Example: a child ACL denies group G and grants nothing directly to user U, who
                // is in G. The walk returns false at the child even if the parent grants U. If the
                // child also grants U directly, granted becomes true and the parent is still
                // checked, where another deny could still return false.
                if( current.IsPermissionDenied(sidset, permission) )
                {
                    if( !current.IsPermissionGranted(userSid, permission) )
                    {
                        return false;
                    }

                    granted = true;
                }
            }

            return granted;
        }

        /// <summary>
        /// Gathers distinct SID names from every ACE along the chain from acl upward, then resolves
        /// each name as a user or else a group. A null acl gives an empty set.
        /// </summary>
        public HashSet<AbstractSecurityEntity> GetAllPrincipalsForAcl(AbstractAcl acl)
        {
            var result = new HashSet<AbstractSecurityEntity>();
            // Names are compared case-sensitively here, while the later lookups ignore case.
            var aces = new HashSet<string>();

            IEnumerable<AbstractAcl> aclList = GetAclList(acl);

            foreach (AbstractAcl current in aclList)
            {
                if (current.Aces != null)
                {
                    foreach (Ace ace in current.Aces)
                    {
                        aces.Add(ace.Sid.Name);
                    }
                }
            }

            foreach (string name in aces)
            {
                result.Add(GetPrincipalForName(name));
            }

            return result;
        }

        /// <summary>
        /// Lazy iterator: each parent is looked up only when the caller advances, so
        /// IsEffectivePermissionGranted stops reading the chain once it returns early.
        /// </summary>
        private IEnumerable<AbstractAcl> GetAclList(AbstractAcl acl)
        {
            if (acl == null)
            {
                yield break;
            }

            var current = acl;
            while (current != null)
            {
                yield return current;

                current = GetParentAclFor(current);
            }
        }

        /// <summary>
        /// Checks group membership only; unlike IsAdministrator, it ignores the authentication
        /// type.
        /// </summary>
        public bool IsInAdministratorGroup(User user)
        {
            return user != null && user.IsInGroup(GetGroupForName(AdministratorGroupName));
        }

        /// <summary>
        /// With Windows or Certificate authentication, any non-null user counts, whatever their
        /// groups.
        /// </summary>
        public bool IsAdministrator(User user)
        {
            return user != null && (user.IsInGroup(GetGroupForName(AdministratorGroupName)) || _IsWindowsOrCertificateAuthenticationType);
        }

        /// <summary>
        /// A non-User owner SID is treated as a group name and checked by membership; a User owner
        /// matches by name, ignoring case. A null acl or owner gives false.
        /// </summary>
        public bool IsOwner(AbstractAcl acl, User user)
        {
            if (acl?.Owner == null)
            {
                return false;
            }

            return acl.Owner.SidType != SidType.User ? user.IsInGroup(GetGroupForName(acl.Owner.Name)) : string.Equals(acl.Owner.Name, user.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null for parts without an ACL and for parts whose root ACL the constructor left
        /// out.
        /// </summary>
        public Acl GetAclForPart(Guid partUuid)
        {
            return _PartUuidAclDict.TryGetValue(partUuid, out var result) ? result : null;
        }

        public CatalogueAcl GetAclForCatalogue(Guid catalogUuid)
        {
            return _CatalogueAclDict.TryGetValue(catalogUuid, out var result) ? result : null;
        }
    }
}
