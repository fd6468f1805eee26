using System.Security.Cryptography;
using System.Text.Json.Nodes;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;
