using SelvoNor.Models;

namespace SelvoNor.Services;
